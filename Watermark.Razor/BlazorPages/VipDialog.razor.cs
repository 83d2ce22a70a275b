/*
 * Starts a payment for an amount and trade name through the injected client and shows the outcome
 * in a snackbar. On success it logs in again, then reports true to the parent through
 * OnImageTouched.
 */
namespace Watermark.Razor.BlazorPages;

using Common = Watermark.Razor.Common;

public partial class VipDialog 
{
	string boxStyle = $"margin: 10px 16px;background:{Colors.Gray.Lighten4}";

	[Microsoft.AspNetCore.Components.Inject]
	IClientInstance ClientInstance { get; set; }
	[Microsoft.AspNetCore.Components.Inject]
	ISnackbar Snackbar { get; set; }

	[Parameter]
	public EventCallback<bool> OnImageTouched { get; set; }
	/// <summary>
	/// Callers cannot await this async void method, so the catch below handles every failure
	/// itself.
	/// </summary>
	async void Pay(decimal cost, string tradeName)
	{
		try
		{
			var result = await ClientInstance.AliPays(cost, tradeName);

			if (result.success)
			{
				Common.ShowMsg(Snackbar, result.data, Severity.Success);
				// The callback waits until ReLogin has finished.
				await ClientInstance.ReLogin();

				if (OnImageTouched.HasDelegate)
				{
					await OnImageTouched.InvokeAsync(true);
				}
			}
			else
			{
				Common.ShowMsg(Snackbar, result?.message?.content ?? "支付失败", Severity.Error);
			}
		}
		catch (Exception e)
		{
			Common.ShowMsg(Snackbar, e.Message, Severity.Error);
		}
	}
}
