using OneOf;

namespace Watermark.Razor.BlazorPages;

[Microsoft.AspNetCore.Components.Route("/test")]
[Microsoft.AspNetCore.Components.Layout(typeof(Components.Layout.MainLayout))]
public partial class TestView : Microsoft.AspNetCore.Components.ComponentBase
{
	[Microsoft.AspNetCore.Components.Inject]
	IJSRuntime JSRuntime { get; set; }

	protected override async Task OnInitializedAsync()
	{
		await LoadTemplatesMarket();
	}


	async Task LoadTemplatesMarket()
	{
		// Reset before adding so repeated loads do not duplicate tabs; slide e maps to
		// sections[e - 1], so order matters.
		sections = [];
		sections.Add(Tuple.Create("热门", "")); 
		sections.Add(Tuple.Create("拼图", "")); 
		sections.Add(Tuple.Create("最新", "")); 

		StateHasChanged();
	}



	/// <summary>
	/// A value not in sections, such as this one, gives IndexOf -1, so the swiper index is -1 + 1
	/// = 0 and the first slide shows.
	/// </summary>
	StringNumber tab = "我的下载";

	List<string> tab1Head = ["我的下载", "我的收藏"];

	List<Tuple<string, string>>? sections = [];

	[Microsoft.AspNetCore.Components.Inject]
	NavigationManager navigationManager { get; set; }
	[Microsoft.AspNetCore.Components.Inject]
	APIHelper api { get; set; }
	[Microsoft.AspNetCore.Components.Inject]

	IWMWatermarkHelper helper { get; set; }
}
