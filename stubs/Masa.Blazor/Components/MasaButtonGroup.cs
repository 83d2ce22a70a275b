// Stands in for Masa.Blazor: what MButton needs from MButtonGroup and MBottomNavigation.
namespace Masa.Blazor
{
    internal interface IMasaButtonGroup
    {
        string ActiveColor { get; }

        void Register(MButton button);

        void Unregister(MButton button);

        bool IsActive(MButton button);

        Task Select(MButton button);
    }
}
