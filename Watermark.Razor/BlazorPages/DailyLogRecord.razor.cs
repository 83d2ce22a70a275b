/*
 * Shows a page with a month selector and two MudBlazor charts: daily sign-ups as a line chart and
 * daily visits as a stacked bar chart. The render tree is built by hand, with small static
 * fragment builders for the titles, charts and grid items. OnInitializedAsync and each month
 * change call LoadCharts. LoadCharts fetches both data sets through APIHelper and rebuilds the
 * series and label arrays that the chart fragments read.
 */
using System.Linq.Expressions;
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Watermark.Shared.Models;

namespace Watermark.Razor.BlazorPages;

[Layout(typeof(Components.Layout.MainLayout))]
[Route("/dms")]
public class DailyLogRecord:PStackPageBase
{
    /// <summary>
    /// Applied only to the visit chart; the sign-up chart gets null and keeps MudChart's default
    /// options.
    /// </summary>
    public ChartOptions Options = new ChartOptions(){YAxisTicks = 200,MaxNumYAxisTicks=100};
    public List<MudBlazor.ChartSeries> SignUpSeries = new List<MudBlazor.ChartSeries>();
    public string[] SignUpXAxisLabels = {};
    public string[] VisitXAxisLabels = {};
    public List<MudBlazor.ChartSeries> VisitSeries = new List<MudBlazor.ChartSeries>();
    /// <summary>
    /// Starts at the current month; 0 means the whole year and is sent to the API as null.
    /// </summary>
    private int month = DateTime.Now.Month;

    /// <summary>
    /// Selector values: 0 is the whole-year option and 1 to 12 are the months.
    /// </summary>
    private List<int> _items = new()
    {
        0,1,2,3,4,5,6,7,8,9,10,11,12
    };

    private int Month
    {
        get
        {
            return month;
        }
        // Setting Month only stores it; the month selector then reloads both charts through LoadCharts.
        set
        {
            month = value;
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\n    .mud-grid-spacing-xs-3 {\n        width: 100%;\n        margin: 0px;\n    }\n</style>\n");
        builder.OpenComponent<PStackPageBarInit>(1);
        builder.AddComponentParameter(2, "Title", "数据");
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Flat", true);
        builder.AddComponentParameter(5, "CenterTitle", true);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\n");
        builder.OpenComponent<MudGrid>(7);
        builder.AddComponentParameter(8, "Style", "overflow: auto;height: 100%;");
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(grid =>
        {
            AddItem(grid, 10, MonthSelect());
            grid.AddMarkupContent(11, "\n    ");
            AddItem(grid, 12, Title("每日注册数"));
            grid.AddMarkupContent(13, "\n    ");
            AddItem(grid, 14, Chart(ChartType.Line, SignUpSeries, SignUpXAxisLabels, null));
            grid.AddMarkupContent(15, "\n    ");
            AddItem(grid, 16, Title("每日访问数"));
            grid.AddMarkupContent(17, "\n    ");
            AddItem(grid, 18, Chart(ChartType.StackedBar, VisitSeries, VisitXAxisLabels, Options));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The region gives each item its own sequence numbering, so the inner 0 to 2 never clash with
    /// the caller's numbers or with other items.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private RenderFragment MonthSelect() => builder =>
    {
        builder.OpenComponent<Masa.Blazor.MSelect<int, int, int>>(0);
        builder.AddComponentParameter(1, "Items", _items);
        // For example, 3 is shown as "3" followed by the month suffix, and 0 as the whole-year
        // label.
        builder.AddComponentParameter(2, "ItemText", new Func<int, string>(u => u == 0 ? "全年" : u+"月"));
        builder.AddComponentParameter(3, "ItemValue", new Func<int, int>(u => u));
        builder.AddComponentParameter(4, "ShowEtc", true);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "Value", Month);
        // The reload is awaited here, so its errors reach the renderer and the charts re-render once it ends.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<int>(this, async d => { Month = d; await LoadCharts(); }));
        // ValueExpression tells MSelect which property Value is bound to.
        builder.AddComponentParameter(8, "ValueExpression", (Expression<Func<int>>)(() => Month));
        builder.CloseComponent();
    };

    private static RenderFragment Title(string text) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h5);
        // The text goes into the markup inside bold tags.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "<b>" + text + "</b>")));
        builder.CloseComponent();
    };

    private static RenderFragment Chart(ChartType type, List<MudBlazor.ChartSeries> series, string[] labels, ChartOptions? options) => builder =>
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 25);
        builder.AddComponentParameter(2, "Height", "100%");
        builder.AddComponentParameter(3, "Width", "100%");
        builder.AddComponentParameter(4, "Class", "my-2 pa-1");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudChart>(0);
            paper.AddComponentParameter(1, "ChartType", type);
            paper.AddComponentParameter(2, "ChartSeries", series);
            paper.AddComponentParameter(3, "XAxisLabels", labels);
            paper.AddComponentParameter(4, "Width", "100%");
            paper.AddComponentParameter(5, "Height", "100%");
            // When options is null, sequence 6 is skipped and MudChart uses its own defaults.
            if (options != null)
            {
                paper.AddComponentParameter(6, "ChartOptions", options);
            }
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    };

    protected override async Task OnInitializedAsync()
    {
        await LoadCharts();
    }

    /// <summary>
    /// The two requests run one after the other. If a request fails, its chart keeps the series and
    /// labels it already had.
    /// </summary>
    private async Task LoadCharts()
    {
        APIHelper api = new();
        // For the whole year (month 0), a null month is passed.
        API<List<APIHelper.GetUserSignUpInfoM>> result = await api.GetUserSignUpInfo("1",month == 0?null:month);
        if (result.success)
        {
            // For a whole-year query, each calendar month becomes one series. Its points are the
            // daily counts, ordered by day of month.
            var months = result.data.GroupBy(x => x.Date.Month).Select(x => new { x.Key, MonthDetail = x.ToList() })
                .ToList();
            // A new list replaces the old one, so series from an earlier selection do not remain.
            SignUpSeries = [];
            foreach (var item in months.OrderBy(x => x.Key))
            {
                ChartSeries chart = new ChartSeries()
                {
                    Name = item.Key.ToString()+"月",
                    Data = item.MonthDetail.OrderBy(x => x.Date.Day).Select(x => 1.0*x.Count).ToArray()
                };
                SignUpSeries.Add(chart);
            }
            var labels = new List<string>();
            // The labels are always 1 to 31, whatever the length of the month.
            for (int i = 1; i <= 31; i++)
            {
                labels.Add(i.ToString());
            }
            SignUpXAxisLabels =labels.ToArray();
        }

        var visits=await api.GetVisit("1",month == 0?null:month);
        if (visits.success)
        {
            // Each visit record gets one label, in the order the API returned the records.
            VisitXAxisLabels = visits.data.Select(x => x.Date.ToString("MM-dd")).ToArray();
            Dictionary<string, List<double>> counts = new Dictionary<string,List<double>>();
            foreach (var item in visits.data)
            {
                // 获取item中的Platform属性
                foreach (var platform in item.Platform)
                {
                    foreach (var page in platform.Page)
                    {
                        // 获取Device、Name属性
                        string key = platform.Device+"-"+page.Name;
                        // 获取Count属性
                        double count = page.Count;
                        // 将Count添加到字典中
                        if (!counts.ContainsKey(key))
                        {
                            counts[key] = new List<double>();
                        }
                        // The n-th value of a series comes from the n-th record that contained
                        // that key.
                        counts[key].Add(count);
                    }
                }
            }
            // Each key becomes one stacked series, in the dictionary's enumeration order.
            VisitSeries = [];
            foreach (KeyValuePair<string, List<double>> kvp in counts)
            {
                ChartSeries chart = new ChartSeries()
                {
                    Name = kvp.Key,
                    Data = kvp.Value.ToArray()
                };
                VisitSeries.Add(chart);
            }
        }
    }
}
