/*
 * Renders a static help panel of frequently asked questions in a MudBlazor paper container, built
 * by hand with a RenderTreeBuilder rather than Razor markup. The single BuildRenderTree override
 * opens the paper, then nests one RenderFragment lambda per level: paper content, then a stack per
 * question, then a text per heading or answer. Nine question stacks are emitted, with a MudDivider
 * between each pair, so eight dividers in all. The component takes no parameters and holds no
 * state, so every render produces the same tree.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Watermark.Shared;

namespace Watermark.Razor.Components;

/// <summary>
/// Has no parameters, fields or event handlers; its whole output comes from BuildRenderTree, so
/// changing the help text means editing the string literals below.
/// </summary>
public class QuestionDialog: ComponentBase
{
    /// <summary>
    /// Sequence numbers passed to each builder call must stay fixed for a given call site and rise
    /// through the method, because Blazor's diffing matches frames by them. Here they run from 0 to
    /// 144 with no repeats, so a new entry should take fresh numbers rather than reuse existing
    /// ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outer paper is the only root frame; every other frame is added inside its
        // ChildContent and it is closed last.
        builder.OpenComponent<MudPaper>(0);
        // Colors.Gray.Lighten4 is a CSS colour string, so the concatenation yields an inline style
        // with a fixed margin and a light grey background.
        builder.AddComponentParameter(1, "Style", (("margin: 10px 16px;background:" + MudBlazor.Colors.Gray.Lighten4)));
        // An elevation of 0 draws the paper flat, without a shadow.
        builder.AddComponentParameter(2, "Elevation", (0));
        builder.AddComponentParameter(3, "class", ("pa-3"));
        // ChildContent is given as a RenderFragment delegate; it runs only when MudPaper renders
        // its child content, not at the moment this line executes.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)((builder2) => {
            // Each question and answer pair lives in its own MudStack opened on builder2, the
            // builder handed to the paper's content fragment.
            builder2.OpenComponent<MudStack>(5);
            // FlexStart packs the heading and answer at the start of the stack's main axis.
            builder2.AddComponentParameter(6, "Justify", (Justify.FlexStart));
            // A new builder name is used at each nesting level so that the inner lambda does not
            // shadow the builder of the enclosing fragment.
            builder2.AddAttribute(7, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(8);
                // Every heading uses subtitle1 and every answer uses subtitle2, so all nine
                // entries have the same two-level visual hierarchy.
                builder3.AddComponentParameter(9, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(10, "ChildContent", (RenderFragment)((builder4) => {
                    // AddMarkupContent inserts the string as raw HTML without encoding, which is
                    // why the strong tag renders as bold. The heading says metadata could not be
                    // read.
                    builder4.AddMarkupContent(11, "<strong>读取不到元数据</strong>");
                }
                ));
                builder3.CloseComponent();
                // Whitespace-only markup frames reproduce the line breaks and indentation of
                // template source; they have no visible effect between the block-level texts.
                builder3.AddMarkupContent(12, "\n        ");
                builder3.OpenComponent<MudText>(13);
                builder3.AddComponentParameter(14, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(15, "ChildContent", (RenderFragment)((builder4) => {
                    // The answer tells the user to tick the metadata option when confirming an
                    // export and to view metadata through the image's properties on right-click.
                    builder4.AddMarkupContent(16, "确认导出时勾选元数据信息，右键图片属性可以查看元数据 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            // The first stack must be closed before the divider is opened, or the divider would be
            // nested inside the question's stack instead of sitting between entries.
            builder2.CloseComponent();
            builder2.AddMarkupContent(17, "\n    ");
            // Each divider gets class my-2 for vertical spacing and is closed immediately, because
            // it takes no child content.
            builder2.OpenComponent<MudDivider>(18);
            builder2.AddComponentParameter(19, "Class", ("my-2"));
            builder2.CloseComponent();
            builder2.AddMarkupContent(20, "\n    ");
            // The second entry, on how to use the app, repeats the same stack, heading and answer
            // pattern with sequence numbers 21 to 32.
            builder2.OpenComponent<MudStack>(21);
            builder2.AddComponentParameter(22, "Justify", (Justify.FlexStart));
            builder2.AddAttribute(23, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(24);
                builder3.AddComponentParameter(25, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(26, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.AddMarkupContent(27, "<strong>如何使用</strong>");
                }
                ));
                builder3.CloseComponent();
                builder3.AddMarkupContent(28, "\n        ");
                builder3.OpenComponent<MudText>(29);
                builder3.AddComponentParameter(30, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(31, "ChildContent", (RenderFragment)((builder4) => {
                    // The answer points the user to video tutorials found through a search on a
                    // video site.
                    builder4.AddMarkupContent(32, "B站搜索 示例用户，有详细使用教程 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            builder2.CloseComponent();
            builder2.AddMarkupContent(33, "\n    ");
            builder2.OpenComponent<MudDivider>(34);
            builder2.AddComponentParameter(35, "Class", ("my-2"));
            builder2.CloseComponent();
            builder2.AddMarkupContent(36, "\n    ");
            builder2.OpenComponent<MudStack>(37);
            builder2.AddComponentParameter(38, "Justify", (Justify.FlexStart));
            builder2.AddAttribute(39, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(40);
                builder3.AddComponentParameter(41, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(42, "ChildContent", (RenderFragment)((builder4) => {
                    // The third entry answers where photos are saved: they appear in the photo
                    // album.
                    builder4.AddMarkupContent(43, "<strong>照片保存到哪里</strong>");
                }
                ));
                builder3.CloseComponent();
                builder3.AddMarkupContent(44, "\n        ");
                builder3.OpenComponent<MudText>(45);
                builder3.AddComponentParameter(46, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(47, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.AddMarkupContent(48, "打开相册会显示在相册中 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            builder2.CloseComponent();
            builder2.AddMarkupContent(49, "\n    ");
            builder2.OpenComponent<MudDivider>(50);
            builder2.AddComponentParameter(51, "Class", ("my-2"));
            builder2.CloseComponent();
            builder2.AddMarkupContent(52, "\n    ");
            builder2.OpenComponent<MudStack>(53);
            builder2.AddComponentParameter(54, "Justify", (Justify.FlexStart));
            builder2.AddAttribute(55, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(56);
                builder3.AddComponentParameter(57, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(58, "ChildContent", (RenderFragment)((builder4) => {
                    // The fourth entry covers batch processing: long-press in the image picker to
                    // select several photos.
                    builder4.AddMarkupContent(59, "<strong>怎么批量处理</strong>");
                }
                ));
                builder3.CloseComponent();
                builder3.AddMarkupContent(60, "\n        ");
                builder3.OpenComponent<MudText>(61);
                builder3.AddComponentParameter(62, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(63, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.AddMarkupContent(64, "打开图片选择界面，长按多选照片 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            builder2.CloseComponent();
            builder2.AddMarkupContent(65, "\n    ");
            builder2.OpenComponent<MudDivider>(66);
            builder2.AddComponentParameter(67, "Class", ("my-2"));
            builder2.CloseComponent();
            builder2.AddMarkupContent(68, "\n    ");
            builder2.OpenComponent<MudStack>(69);
            builder2.AddComponentParameter(70, "Justify", (Justify.FlexStart));
            builder2.AddAttribute(71, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(72);
                builder3.AddComponentParameter(73, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(74, "ChildContent", (RenderFragment)((builder4) => {
                    // The fifth entry says coins are used to download user templates that cost
                    // coins.
                    builder4.AddMarkupContent(75, "<strong>硬币有什么用</strong>");
                }
                ));
                builder3.CloseComponent();
                builder3.AddMarkupContent(76, "\n        ");
                builder3.OpenComponent<MudText>(77);
                builder3.AddComponentParameter(78, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(79, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.AddMarkupContent(80, "可以下载需要硬币的用户模板 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            builder2.CloseComponent();
            builder2.AddMarkupContent(81, "\n    ");
            builder2.OpenComponent<MudDivider>(82);
            builder2.AddComponentParameter(83, "Class", ("my-2"));
            builder2.CloseComponent();
            builder2.AddMarkupContent(84, "\n    ");
            builder2.OpenComponent<MudStack>(85);
            builder2.AddComponentParameter(86, "Justify", (Justify.FlexStart));
            builder2.AddAttribute(87, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(88);
                builder3.AddComponentParameter(89, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(90, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.AddMarkupContent(91, "<strong>硬币怎么获取</strong>");
                }
                ));
                builder3.CloseComponent();
                builder3.AddMarkupContent(92, "\n        ");
                builder3.OpenComponent<MudText>(93);
                builder3.AddComponentParameter(94, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(95, "ChildContent", (RenderFragment)((builder4) => {
                    // The sixth answer explains that other users pay coins to the author when they
                    // download that author's template, and that each user starts with 50 coins.
                    builder4.AddMarkupContent(96, "其他用户下载你的模板会支付给你相应的硬币，每个用户初始50枚硬币 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            builder2.CloseComponent();
            builder2.AddMarkupContent(97, "\n    ");
            builder2.OpenComponent<MudDivider>(98);
            builder2.AddComponentParameter(99, "Class", ("my-2"));
            builder2.CloseComponent();
            builder2.AddMarkupContent(100, "\n    ");
            builder2.OpenComponent<MudStack>(101);
            builder2.AddComponentParameter(102, "Justify", (Justify.FlexStart));
            builder2.AddAttribute(103, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(104);
                builder3.AddComponentParameter(105, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(106, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.AddMarkupContent(107, "<strong>如何制作自己的模板</strong>");
                }
                ));
                builder3.CloseComponent();
                builder3.AddMarkupContent(108, "\n        ");
                builder3.OpenComponent<MudText>(109);
                builder3.AddComponentParameter(110, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(111, "ChildContent", (RenderFragment)((builder4) => {
                    // The seventh answer says templates can be created in the desktop build, with
                    // mobile creation planned.
                    builder4.AddMarkupContent(112, "下载Windows版的可以制作模板，后续会支持移动端创建 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            builder2.CloseComponent();
            builder2.AddMarkupContent(113, "\n    ");
            builder2.OpenComponent<MudDivider>(114);
            builder2.AddComponentParameter(115, "Class", ("my-2"));
            builder2.CloseComponent();
            builder2.AddMarkupContent(116, "\n    ");
            builder2.OpenComponent<MudStack>(117);
            builder2.AddComponentParameter(118, "Justify", (Justify.FlexStart));
            builder2.AddAttribute(119, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(120);
                builder3.AddComponentParameter(121, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(122, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.AddMarkupContent(123, "<strong>图标可以替换吗</strong>");
                }
                ));
                builder3.CloseComponent();
                builder3.AddMarkupContent(124, "\n        ");
                builder3.OpenComponent<MudText>(125);
                builder3.AddComponentParameter(126, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(127, "ChildContent", (RenderFragment)((builder4) => {
                    // The eighth answer says a template's icon can be swapped on the generation
                    // screen without making a new template.
                    builder4.AddMarkupContent(128, "每个模板的图标都可以在生成界面二次替换，无需重复制作模板 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            builder2.CloseComponent();
            builder2.AddMarkupContent(129, "\n    ");
            builder2.OpenComponent<MudDivider>(130);
            builder2.AddComponentParameter(131, "Class", ("my-2"));
            builder2.CloseComponent();
            builder2.AddMarkupContent(132, "\n    ");
            builder2.OpenComponent<MudStack>(133);
            builder2.AddComponentParameter(134, "Justify", (Justify.FlexStart));
            builder2.AddAttribute(135, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<MudText>(136);
                builder3.AddComponentParameter(137, "Typo", (Typo.subtitle1));
                builder3.AddAttribute(138, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.AddMarkupContent(139, "<strong>品牌LOGO可以自动识别吗</strong>");
                }
                ));
                builder3.CloseComponent();
                builder3.AddMarkupContent(140, "\n        ");
                builder3.OpenComponent<MudText>(141);
                builder3.AddComponentParameter(142, "Typo", (Typo.subtitle2));
                builder3.AddAttribute(143, "ChildContent", (RenderFragment)((builder4) => {
                    // The last answer says brand logo recognition is turned on by ticking
                    // auto-recognize in the icon column of the template editor.
                    builder4.AddMarkupContent(144, "在模板编辑界面图标一栏勾选自动识别 ");
                }
                ));
                builder3.CloseComponent();
            }
            ));
            // The last stack is closed without a trailing divider, so dividers appear only between
            // entries.
            builder2.CloseComponent();
        }
        ));
        // Closing the paper ends the root frame; every Open call above is matched by exactly one
        // Close call at the same nesting level.
        builder.CloseComponent();
    }
}
