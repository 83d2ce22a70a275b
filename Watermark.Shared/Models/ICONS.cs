/*
 * Collects compile-time string constants for icons and colours. Each icon member maps a UI role to
 * a Material Design Icons class name with the "mdi-" prefix. The nested Colors classes hold hex
 * colour codes grouped by hue. Because the values are const, they are compiled into every caller,
 * so changing one means rebuilding each project that uses it.
 */
namespace Watermark.Shared.Models
{
    /// <summary>
    /// 图标（Material Design Icons 名称）和颜色
    /// </summary>
    public static class ICONS
    {
        public const string Account = "mdi-account";
        public const string Add = "mdi-plus";
        public const string ArrowRight = "mdi-chevron-right";
        public const string Bell = "mdi-bell-outline";
        public const string Bold = "mdi-format-bold";
        public const string CloudUpload = "mdi-cloud-upload-outline";
        public const string DeleteOutline = "mdi-delete-outline";
        public const string Download = "mdi-download";
        public const string DragHorizon = "mdi-arrow-split-vertical";
        public const string Edit = "mdi-pencil-outline";
        public const string Exit = "mdi-logout";
        public const string FullScreen = "mdi-fullscreen";
        public const string FullScreenExit = "mdi-fullscreen-exit";
        public const string Italic = "mdi-format-italic";
        public const string OpenNew = "mdi-folder-open-outline";
        public const string Refresh = "mdi-refresh";
        public const string Save = "mdi-content-save-outline";
        public const string SaveAs = "mdi-content-save-edit-outline";
        public const string Search = "mdi-magnify";
        public const string Setting = "mdi-cog-outline";
        public const string Share = "mdi-share-variant";

        /// <summary>
        /// Colours are nested by hue, so callers write names such as ICONS.Colors.Gray.Light2.
        /// </summary>
        public static class Colors
        {
            public static class Black
            {
                public const string Light1 = "#424242";
            }

            /// <summary>
            /// Higher Light numbers are lighter shades, running from #E0E0E0 at Light1 to #FAFAFA
            /// at Light4.
            /// </summary>
            public static class Gray
            {
                public const string Light1 = "#E0E0E0";
                public const string Light2 = "#EEEEEE";
                public const string Light3 = "#F5F5F5";
                public const string Light4 = "#FAFAFA";
            }
        }
    }
}
