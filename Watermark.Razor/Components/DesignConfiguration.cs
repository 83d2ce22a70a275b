/*
 * Renders a tabbed settings panel for one WMCanvas by building the Blazor render tree in code, and
 * keeps image previews for that canvas. Most controls write their new value straight into the
 * canvas model through an EventCallback created with this component as receiver, so the component
 * re-renders and the control reads the stored value back. Previews live in ImagesBase64, keyed by
 * "default" for the base image or by a container's or logo's ID. OnInitializedAsync fills that
 * dictionary from the template folder, and the select and remove handlers rewrite files there and
 * update the matching entry. Picking a logo takes two steps: SelectImage stores the logo in the
 * Logo field and opens the dialog, and SelectLogoCallback finishes the pick with that stored logo.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Watermark.Razor.Parts;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components
{
    /// <summary>
    /// Component with no markup file. All of its UI comes from the BuildRenderTree override, and
    /// its state is the canvas parameter it edits in place plus the tab, preview and dialog fields
    /// declared further down.
    /// </summary>
    public class DesignConfiguration : ComponentBase
    {
        /// <summary>
        /// The sequence numbers are literals that rise through the source order, and Blazor's diff
        /// uses them to match frames between renders. A new control needs its own literal number,
        /// never a computed one. The loop over tabs reuses numbers 8 to 12 for every header, which
        /// is allowed because they come from the same source position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The caller's Style goes on the outer div, which wraps the tab headers and the
            // scrolling body. The body's calc(100% - 30px) depends on the header height of 30 set
            // just below.
            builder.AddAttribute(1, "style", Style);

            builder.OpenComponent<MTabs>(2);
            builder.AddComponentParameter(3, "Height", (StringNumber)30);
            builder.AddComponentParameter(4, "FixedTabs", true);
            // The same tab field feeds MTabsItems further down, so the selected header and the
            // shown body stay in step.
            builder.AddComponentParameter(5, "Value", tab);
            // Writing tab here lets the EventCallback re-render this component, and that re-render
            // is what switches the body below.
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<StringNumber>(this, v => tab = v));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(tabsBuilder =>
            {
                // Each string in tabs serves as both value and label. It must equal the value
                // given to one of the four MTabItem entries below, or its header opens no body.
                foreach (var sub in tabs)
                {
                    tabsBuilder.OpenComponent<MTab>(8);
                    tabsBuilder.AddComponentParameter(9, "Value", (StringNumber)sub);
                    tabsBuilder.AddComponentParameter(10, "Style", "min-width:0px;");
                    tabsBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(tabBuilder => tabBuilder.AddContent(12, sub)));
                    tabsBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "style", "overflow-y: auto; scrollbar-width: none; height:calc(100% - 30px);");

            builder.OpenComponent<MTabsItems>(15);
            builder.AddComponentParameter(16, "Value", tab);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(items =>
            {
                // 大纲
                items.OpenComponent<MTabItem>(18);
                // Tab values are matched by string, so this literal and the three below must stay
                // equal to the entries of tabs.
                items.AddComponentParameter(19, "Value", (StringNumber)"大纲");
                items.AddComponentParameter(20, "Transition", "");
                items.AddComponentParameter(21, "ReverseTransition", "");
                items.AddAttribute(22, "ChildContent", (RenderFragment)(outline =>
                {
                    // The outline tab hands the whole canvas and the caller's PropertyChanged
                    // handler to EditComponentDialog. Edits made there therefore act on the same
                    // model object that this panel binds.
                    outline.OpenComponent<EditComponentDialog>(23);
                    outline.AddComponentParameter(24, "mCanvas", canvas);
                    outline.AddComponentParameter(25, "PropertyChanged", PropertyChanged);
                    outline.CloseComponent();
                }));
                items.CloseComponent();

                // 画布
                items.OpenComponent<MTabItem>(26);
                items.AddComponentParameter(27, "Value", (StringNumber)"画布");
                items.AddComponentParameter(28, "Class", "pa-1");
                items.AddComponentParameter(29, "Transition", "");
                items.AddComponentParameter(30, "ReverseTransition", "");
                items.AddAttribute(31, "ChildContent", (RenderFragment)(canvasTab =>
                {
                    canvasTab.OpenComponent<MCard>(32);
                    canvasTab.AddComponentParameter(33, "Flat", true);
                    canvasTab.AddAttribute(34, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<InputField>(35);
                        card.AddComponentParameter(36, "Name", "模板名称");
                        // From here on, each control reads its value from canvas and writes
                        // changes straight back into it. Because each callback is created with
                        // this as receiver, the component re-renders after the write and the
                        // control gets the stored value back.
                        card.AddComponentParameter(37, "Value", canvas.Name);
                        card.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, v => canvas.Name = v));
                        card.CloseComponent();

                        card.OpenComponent<ColorPicker>(39);
                        card.AddComponentParameter(40, "Name", "背景颜色");
                        card.AddComponentParameter(41, "Color", canvas.BackgroundColor);
                        card.AddComponentParameter(42, "ColorChanged", EventCallback.Factory.Create<string>(this, v => canvas.BackgroundColor = v));
                        card.CloseComponent();

                        // Mandatory radio group for the canvas type. The branch further down
                        // depends on the value chosen here, so a change rebuilds the card with the
                        // other set of controls after the re-render.
                        card.OpenComponent<MRadioGroup<CanvasType>>(43);
                        card.AddComponentParameter(44, "Mandatory", true);
                        card.AddComponentParameter(45, "Value", canvas.CanvasType);
                        card.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<CanvasType>(this, v => canvas.CanvasType = v));
                        card.AddComponentParameter(47, "ValueExpression", (Expression<Func<CanvasType>>)(() => canvas.CanvasType));
                        card.AddAttribute(48, "ChildContent", (RenderFragment)(radios =>
                        {
                            radios.OpenComponent<MRadio<CanvasType>>(49);
                            radios.AddComponentParameter(50, "Label", "单图");
                            radios.AddComponentParameter(51, "Value", CanvasType.Single);
                            radios.CloseComponent();

                            radios.OpenComponent<MRadio<CanvasType>>(52);
                            radios.AddComponentParameter(53, "Label", "拼图");
                            radios.AddComponentParameter(54, "Value", CanvasType.Puzzle);
                            radios.CloseComponent();
                        }));
                        card.CloseComponent();

                        // Single shows the base image, margin, equal-border, shadow, corner and
                        // blur panels. Every other CanvasType value, including Puzzle, gets the
                        // ratio picker and the custom size sliders instead.
                        if (canvas.CanvasType == CanvasType.Single)
                        {
                            card.OpenComponent<ExpandPanel>(55);
                            card.AddComponentParameter(56, "Desc", "基本图片");
                            card.AddComponentParameter(57, "Class", "my-1");
                            // The panel's expanded state is the model flag itself: opening the
                            // panel sets ImageProperties.Show and closing it clears the flag. The
                            // shadow, corner and blur panels below work the same way, each with
                            // its own flag.
                            card.AddComponentParameter(58, "Expanded", canvas.ImageProperties.Show);
                            card.AddComponentParameter(59, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.ImageProperties.Show = v));
                            card.AddAttribute(60, "ChildContent", (RenderFragment)(panel =>
                            {
                                panel.OpenComponent<ImageSelect>(61);
                                // ImageSelect receives the whole preview dictionary and the key
                                // "default", which is the entry for the base image that
                                // OnInitializedAsync and SelectDefaultImage fill.
                                panel.AddComponentParameter(62, "ImagesBase64", ImagesBase64);
                                panel.AddComponentParameter(63, "Key", "default");
                                panel.AddComponentParameter(64, "Size", 250);
                                panel.AddComponentParameter(65, "Simple", true);
                                // Delete only drops the preview entry. default.jpg stays in the
                                // template folder on disk and is read again the next time
                                // OnInitializedAsync runs.
                                panel.AddComponentParameter(66, "Delete", EventCallback.Factory.Create(this, () => ImagesBase64.Remove("default", out _)));
                                // SelectDefaultImage returns void, so this EventCallback counts as
                                // finished as soon as the method hands control back at its first
                                // unfinished await. For that reason the method calls
                                // StateHasChanged itself once the new preview exists.
                                panel.AddComponentParameter(67, "SelectDefaultImage", EventCallback.Factory.Create<MouseEventArgs>(this, SelectDefaultImage));
                                panel.CloseComponent();
                            }));
                            card.CloseComponent();

                            card.OpenComponent<ExpandPanel>(68);
                            card.AddComponentParameter(69, "Desc", "边距");
                            // Margins have no on/off flag, so this panel is always open and shows
                            // no switch.
                            card.AddComponentParameter(70, "Expanded", true);
                            card.AddComponentParameter(71, "Class", "my-1");
                            card.AddComponentParameter(72, "ShowSwitch", false);
                            card.AddAttribute(73, "ChildContent", (RenderFragment)(panel =>
                            {
                                panel.OpenComponent<SliderInput<double>>(74);
                                // 1d matches the double element type of these sliders, while the
                                // int sliders elsewhere pass the int literal 1. Step follows each
                                // slider's element type.
                                panel.AddComponentParameter(75, "Step", 1d);
                                panel.AddComponentParameter(76, "Name", "上边距");
                                panel.AddComponentParameter(77, "Value", canvas.BorderThickness.Top);
                                // Each slider writes one side of BorderThickness in place and
                                // leaves the other three sides as they are.
                                panel.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<double>(this, v => canvas.BorderThickness.Top = v));
                                panel.CloseComponent();

                                panel.OpenComponent<SliderInput<double>>(79);
                                panel.AddComponentParameter(80, "Step", 1d);
                                panel.AddComponentParameter(81, "Name", "下边距");
                                panel.AddComponentParameter(82, "Value", canvas.BorderThickness.Bottom);
                                panel.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<double>(this, v => canvas.BorderThickness.Bottom = v));
                                panel.CloseComponent();

                                panel.OpenComponent<SliderInput<double>>(84);
                                panel.AddComponentParameter(85, "Step", 1d);
                                panel.AddComponentParameter(86, "Name", "左边距");
                                panel.AddComponentParameter(87, "Value", canvas.BorderThickness.Left);
                                panel.AddComponentParameter(88, "ValueChanged", EventCallback.Factory.Create<double>(this, v => canvas.BorderThickness.Left = v));
                                panel.CloseComponent();

                                panel.OpenComponent<SliderInput<double>>(89);
                                panel.AddComponentParameter(90, "Step", 1d);
                                panel.AddComponentParameter(91, "Name", "右边距");
                                panel.AddComponentParameter(92, "Value", canvas.BorderThickness.Right);
                                panel.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<double>(this, v => canvas.BorderThickness.Right = v));
                                panel.CloseComponent();
                            }));
                            card.CloseComponent();

                            card.OpenComponent<ExpandPanel>(94);
                            card.AddComponentParameter(95, "Desc", "边框等宽");
                            card.AddComponentParameter(96, "Expanded", true);
                            card.AddComponentParameter(97, "Class", "my-1");
                            card.AddComponentParameter(98, "ShowSwitch", false);
                            card.AddComponentParameter(99, "FlexStart", true);
                            card.AddAttribute(100, "ChildContent", (RenderFragment)(panel =>
                            {
                                // One checkbox per side writes the matching BorderSameWidth flag.
                                // The four flags are independent of each other, and none of them
                                // changes the margin values above.
                                panel.OpenComponent<MCheckbox<bool>>(101);
                                panel.AddComponentParameter(102, "Dense", true);
                                panel.AddComponentParameter(103, "HideDetails", (StringBoolean)true);
                                panel.AddComponentParameter(104, "Label", "上");
                                panel.AddComponentParameter(105, "Value", canvas.BorderSameWidth.Top);
                                panel.AddComponentParameter(106, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => canvas.BorderSameWidth.Top = v));
                                panel.AddComponentParameter(107, "ValueExpression", (Expression<Func<bool>>)(() => canvas.BorderSameWidth.Top));
                                panel.CloseComponent();

                                panel.OpenComponent<MCheckbox<bool>>(108);
                                panel.AddComponentParameter(109, "Dense", true);
                                panel.AddComponentParameter(110, "HideDetails", (StringBoolean)true);
                                panel.AddComponentParameter(111, "Label", "下");
                                panel.AddComponentParameter(112, "Value", canvas.BorderSameWidth.Bottom);
                                panel.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => canvas.BorderSameWidth.Bottom = v));
                                panel.AddComponentParameter(114, "ValueExpression", (Expression<Func<bool>>)(() => canvas.BorderSameWidth.Bottom));
                                panel.CloseComponent();

                                panel.OpenComponent<MCheckbox<bool>>(115);
                                panel.AddComponentParameter(116, "Dense", true);
                                panel.AddComponentParameter(117, "HideDetails", (StringBoolean)true);
                                panel.AddComponentParameter(118, "Label", "左");
                                panel.AddComponentParameter(119, "Value", canvas.BorderSameWidth.Left);
                                panel.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => canvas.BorderSameWidth.Left = v));
                                panel.AddComponentParameter(121, "ValueExpression", (Expression<Func<bool>>)(() => canvas.BorderSameWidth.Left));
                                panel.CloseComponent();

                                panel.OpenComponent<MCheckbox<bool>>(122);
                                panel.AddComponentParameter(123, "Dense", true);
                                panel.AddComponentParameter(124, "HideDetails", (StringBoolean)true);
                                panel.AddComponentParameter(125, "Label", "右");
                                panel.AddComponentParameter(126, "Value", canvas.BorderSameWidth.Right);
                                panel.AddComponentParameter(127, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => canvas.BorderSameWidth.Right = v));
                                panel.AddComponentParameter(128, "ValueExpression", (Expression<Func<bool>>)(() => canvas.BorderSameWidth.Right));
                                panel.CloseComponent();
                            }));
                            card.CloseComponent();

                            card.OpenComponent<ExpandPanel>(129);
                            card.AddComponentParameter(130, "Desc", "阴影");
                            card.AddComponentParameter(131, "Class", "my-1");
                            card.AddComponentParameter(132, "Expanded", canvas.ImageProperties.EnableShadow);
                            card.AddComponentParameter(133, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.ImageProperties.EnableShadow = v));
                            card.AddAttribute(134, "ChildContent", (RenderFragment)(panel =>
                            {
                                // ColorPicker delivers colors as strings, and they are stored
                                // unchanged in ShadowColor.
                                panel.OpenComponent<ColorPicker>(135);
                                panel.AddComponentParameter(136, "Name", "颜色");
                                panel.AddComponentParameter(137, "Color", canvas.ImageProperties.ShadowColor);
                                panel.AddComponentParameter(138, "ColorChanged", EventCallback.Factory.Create<string>(this, v => canvas.ImageProperties.ShadowColor = v));
                                panel.CloseComponent();

                                panel.OpenComponent<SliderInput<int>>(139);
                                panel.AddComponentParameter(140, "Step", 1);
                                panel.AddComponentParameter(141, "Name", "深度");
                                panel.AddComponentParameter(142, "Unit", "");
                                panel.AddComponentParameter(143, "Value", canvas.ImageProperties.ShadowRange);
                                panel.AddComponentParameter(144, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.ImageProperties.ShadowRange = v));
                                panel.CloseComponent();
                            }));
                            card.CloseComponent();

                            card.OpenComponent<ExpandPanel>(145);
                            card.AddComponentParameter(146, "Desc", "圆角");
                            card.AddComponentParameter(147, "Class", "my-1");
                            card.AddComponentParameter(148, "Expanded", canvas.ImageProperties.EnableRadius);
                            card.AddComponentParameter(149, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.ImageProperties.EnableRadius = v));
                            card.AddAttribute(150, "ChildContent", (RenderFragment)(panel =>
                            {
                                panel.OpenComponent<SliderInput<int>>(151);
                                panel.AddComponentParameter(152, "Step", 1);
                                panel.AddComponentParameter(153, "Name", "度数");
                                panel.AddComponentParameter(154, "Unit", "");
                                panel.AddComponentParameter(155, "Value", canvas.ImageProperties.CornerRadius);
                                panel.AddComponentParameter(156, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.ImageProperties.CornerRadius = v));
                                panel.CloseComponent();
                            }));
                            card.CloseComponent();

                            card.OpenComponent<ExpandPanel>(157);
                            card.AddComponentParameter(158, "Desc", "背景高斯模糊");
                            card.AddComponentParameter(159, "Class", "my-1");
                            card.AddComponentParameter(160, "Expanded", canvas.ImageProperties.EnableGaussianBlur);
                            card.AddComponentParameter(161, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.ImageProperties.EnableGaussianBlur = v));
                            card.AddAttribute(162, "ChildContent", (RenderFragment)(panel =>
                            {
                                panel.OpenComponent<SliderInput<int>>(163);
                                panel.AddComponentParameter(164, "Step", 1);
                                panel.AddComponentParameter(165, "Name", "深度");
                                panel.AddComponentParameter(166, "Unit", "");
                                panel.AddComponentParameter(167, "Value", canvas.ImageProperties.GaussianDeep);
                                panel.AddComponentParameter(168, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.ImageProperties.GaussianDeep = v));
                                panel.CloseComponent();
                            }));
                            card.CloseComponent();
                        }
                        else
                        {
                            // In puzzle mode the ratio goes through LengthWidthRatioChanged, which
                            // also sets CustomWidth and CustomHeight. The two sliders below
                            // therefore show the recalculated size once the component re-renders.
                            card.OpenComponent<MSelect<string, string, string>>(169);
                            card.AddComponentParameter(170, "Value", canvas.LengthWidthRatio);
                            card.AddComponentParameter(171, "Dense", true);
                            card.AddComponentParameter(172, "Items", Ratios);
                            // The ratio strings act as both the display text and the stored value.
                            card.AddComponentParameter(173, "ItemText", new Func<string, string>(e => e));
                            card.AddComponentParameter(174, "ItemValue", new Func<string, string>(e => e));
                            card.AddComponentParameter(175, "ValueChanged", EventCallback.Factory.Create<string>(this, LengthWidthRatioChanged));
                            card.CloseComponent();

                            // These sliders change only CustomWidth and CustomHeight.
                            // LengthWidthRatio keeps the last picked ratio even when the sizes no
                            // longer match it.
                            card.OpenComponent<SliderInput<int>>(176);
                            card.AddComponentParameter(177, "Step", 1);
                            card.AddComponentParameter(178, "Name", "自定义宽度");
                            card.AddComponentParameter(179, "Unit", "px");
                            card.AddComponentParameter(180, "Value", canvas.CustomWidth);
                            card.AddComponentParameter(181, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.CustomWidth = v));
                            card.CloseComponent();

                            card.OpenComponent<SliderInput<int>>(182);
                            card.AddComponentParameter(183, "Step", 1);
                            card.AddComponentParameter(184, "Name", "自定义高度");
                            card.AddComponentParameter(185, "Unit", "px");
                            card.AddComponentParameter(186, "Value", canvas.CustomHeight);
                            card.AddComponentParameter(187, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.CustomHeight = v));
                            card.CloseComponent();
                        }
                    }));
                    canvasTab.CloseComponent();
                }));
                items.CloseComponent();

                // 画幅
                items.OpenComponent<MTabItem>(188);
                items.AddComponentParameter(189, "Value", (StringNumber)"画幅");
                items.AddComponentParameter(190, "Transition", "");
                items.AddComponentParameter(191, "ReverseTransition", "");
                items.AddAttribute(192, "ChildContent", (RenderFragment)(frameTab =>
                {
                    frameTab.OpenComponent<ExpandPanel>(193);
                    frameTab.AddComponentParameter(194, "Desc", "画幅");
                    frameTab.AddComponentParameter(195, "Color", ICONS.Colors.Gray.Light1);
                    frameTab.AddComponentParameter(196, "Class", "ma-1 pa-1");
                    // In the frame tab, the outer panel's expanded state is
                    // FrameProperties.Enabled, so collapsing the panel turns the frame off. The
                    // nested panels below keep their own flags.
                    frameTab.AddComponentParameter(197, "Expanded", canvas.FrameProperties.Enabled);
                    frameTab.AddComponentParameter(198, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.FrameProperties.Enabled = v));
                    frameTab.AddAttribute(199, "ChildContent", (RenderFragment)(frame =>
                    {
                        // This picker writes only LengthWidthRatio and leaves CustomWidth and
                        // CustomHeight alone. The puzzle picker binds the same property but routes
                        // through LengthWidthRatioChanged, which also resizes the canvas.
                        frame.OpenComponent<MSelect<string, string, string>>(200);
                        frame.AddComponentParameter(201, "Items", Ratios);
                        frame.AddComponentParameter(202, "ItemText", new Func<string, string>(e => e));
                        frame.AddComponentParameter(203, "ItemValue", new Func<string, string>(u => u));
                        frame.AddComponentParameter(204, "Dense", true);
                        frame.AddComponentParameter(205, "HideDetails", (StringBoolean)true);
                        frame.AddComponentParameter(206, "PersistentHint", true);
                        frame.AddComponentParameter(207, "Label", "");
                        frame.AddComponentParameter(208, "Class", "ma-1");
                        frame.AddComponentParameter(209, "Value", canvas.LengthWidthRatio);
                        frame.AddComponentParameter(210, "ValueChanged", EventCallback.Factory.Create<string>(this, v => canvas.LengthWidthRatio = v));
                        frame.AddComponentParameter(211, "ValueExpression", (Expression<Func<string>>)(() => canvas.LengthWidthRatio));
                        frame.CloseComponent();

                        frame.OpenComponent<SliderInput<int>>(212);
                        frame.AddComponentParameter(213, "Step", 1);
                        frame.AddComponentParameter(214, "Name", "内边距");
                        frame.AddComponentParameter(215, "Unit", "%");
                        // BorderPadding is stored as a plain int and shown with a percent unit.
                        frame.AddComponentParameter(216, "Value", canvas.FrameProperties.BorderPadding);
                        frame.AddComponentParameter(217, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.FrameProperties.BorderPadding = v));
                        frame.CloseComponent();

                        frame.OpenComponent<ExpandPanel>(218);
                        frame.AddComponentParameter(219, "Desc", "阴影");
                        frame.AddComponentParameter(220, "Class", "my-1");
                        frame.AddComponentParameter(221, "Expanded", canvas.FrameProperties.EnableShadow);
                        frame.AddComponentParameter(222, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.FrameProperties.EnableShadow = v));
                        frame.AddAttribute(223, "ChildContent", (RenderFragment)(panel =>
                        {
                            panel.OpenComponent<ColorPicker>(224);
                            panel.AddComponentParameter(225, "Name", "颜色");
                            panel.AddComponentParameter(226, "Color", canvas.FrameProperties.ShadowColor);
                            panel.AddComponentParameter(227, "ColorChanged", EventCallback.Factory.Create<string>(this, v => canvas.FrameProperties.ShadowColor = v));
                            panel.CloseComponent();

                            panel.OpenComponent<SliderInput<int>>(228);
                            panel.AddComponentParameter(229, "Step", 1);
                            panel.AddComponentParameter(230, "Name", "深度");
                            panel.AddComponentParameter(231, "Unit", "");
                            panel.AddComponentParameter(232, "Value", canvas.FrameProperties.ShadowRange);
                            panel.AddComponentParameter(233, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.FrameProperties.ShadowRange = v));
                            panel.CloseComponent();
                        }));
                        frame.CloseComponent();

                        frame.OpenComponent<ExpandPanel>(234);
                        frame.AddComponentParameter(235, "Desc", "圆角");
                        frame.AddComponentParameter(236, "Class", "my-1");
                        frame.AddComponentParameter(237, "Expanded", canvas.FrameProperties.EnableRadius);
                        frame.AddComponentParameter(238, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.FrameProperties.EnableRadius = v));
                        frame.AddAttribute(239, "ChildContent", (RenderFragment)(panel =>
                        {
                            panel.OpenComponent<SliderInput<int>>(240);
                            panel.AddComponentParameter(241, "Step", 1);
                            panel.AddComponentParameter(242, "Name", "度数");
                            panel.AddComponentParameter(243, "Unit", "");
                            panel.AddComponentParameter(244, "Value", canvas.FrameProperties.CornerRadius);
                            panel.AddComponentParameter(245, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.FrameProperties.CornerRadius = v));
                            panel.CloseComponent();
                        }));
                        frame.CloseComponent();

                        frame.OpenComponent<ExpandPanel>(246);
                        frame.AddComponentParameter(247, "Desc", "背景高斯模糊");
                        frame.AddComponentParameter(248, "Class", "my-1");
                        frame.AddComponentParameter(249, "Expanded", canvas.FrameProperties.EnableGaussianBlur);
                        frame.AddComponentParameter(250, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.FrameProperties.EnableGaussianBlur = v));
                        frame.AddAttribute(251, "ChildContent", (RenderFragment)(panel =>
                        {
                            panel.OpenComponent<SliderInput<int>>(252);
                            panel.AddComponentParameter(253, "Step", 1);
                            panel.AddComponentParameter(254, "Name", "深度");
                            panel.AddComponentParameter(255, "Unit", "");
                            panel.AddComponentParameter(256, "Value", canvas.FrameProperties.GaussianDeep);
                            panel.AddComponentParameter(257, "ValueChanged", EventCallback.Factory.Create<int>(this, v => canvas.FrameProperties.GaussianDeep = v));
                            panel.CloseComponent();
                        }));
                        frame.CloseComponent();

                        frame.OpenComponent<ExpandPanel>(258);
                        frame.AddComponentParameter(259, "Desc", "原背景透明");
                        frame.AddComponentParameter(260, "Class", "my-1");
                        // This panel has no child content, so expanding or collapsing it only
                        // toggles BeforeBkTransparent.
                        frame.AddComponentParameter(261, "Expanded", canvas.FrameProperties.BeforeBkTransparent);
                        frame.AddComponentParameter(262, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v => canvas.FrameProperties.BeforeBkTransparent = v));
                        frame.CloseComponent();
                    }));
                    frameTab.CloseComponent();
                }));
                items.CloseComponent();

                // 图层
                items.OpenComponent<MTabItem>(263);
                items.AddComponentParameter(264, "Value", (StringNumber)"图层");
                items.AddComponentParameter(265, "Transition", "");
                items.AddComponentParameter(266, "ReverseTransition", "");
                items.AddAttribute(267, "ChildContent", (RenderFragment)(layers =>
                {
                    // The layers tab gets the same ImagesBase64 object, not a copy, so entry
                    // changes made by either side are seen by both. Removing or picking an image
                    // is handed back to RemoveImage and SelectImage.
                    layers.OpenComponent<DesignConfigurationLayers>(268);
                    layers.AddComponentParameter(269, "canvas", canvas);
                    layers.AddComponentParameter(270, "ImagesBase64", ImagesBase64);
                    layers.AddComponentParameter(271, "RemoveImageEvt", EventCallback.Factory.Create<Watermark.Shared.Models.WMContainer>(this, RemoveImage));
                    layers.AddComponentParameter(272, "SelectImageEvt", EventCallback.Factory.Create<Watermark.Shared.Models.IWMControl>(this, SelectImage));
                    layers.CloseComponent();
                }));
                items.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            // These two closes end the scrolling body div first and then the outer div.
            builder.CloseElement();

            // The logo dialog sits after the outer div as a sibling, outside the styled panel. Its
            // open state is showLogoStore, which SelectImage sets and SelectLogoCallback clears.
            builder.OpenComponent<MDialog>(273);
            builder.AddComponentParameter(274, "ContentStyle", "height: 90%;overflow:hidden;scrollbar-width: none;border: 15px solid #fff;");
            builder.AddComponentParameter(275, "Value", showLogoStore);
            builder.AddComponentParameter(276, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => showLogoStore = v));
            builder.AddAttribute(277, "ChildContent", (RenderFragment)(dialog =>
            {
                // LogoDialogContent exists only while the dialog is open. It is built anew each
                // time a logo is picked and removed again when the dialog closes.
                if (showLogoStore)
                {
                    dialog.OpenComponent<LogoDialogContent>(278);
                    // Only the pair's Key is used later, as the logo's file name inside the logo
                    // store folder.
                    dialog.AddComponentParameter(279, "OnClick", EventCallback.Factory.Create<KeyValuePair<string, string>>(this, e => SelectLogoCallback(e)));
                    dialog.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        [Parameter]
        public string Style { get; set; } = "";

        /// <summary>
        /// Selected tab value, shared by the headers and the bodies. Once a tab is chosen, it holds
        /// one of the strings in tabs.
        /// </summary>
        Masa.Blazor.StringNumber tab;

        /// <summary>
        /// The model this panel edits. Every binding writes into it in place, so any holder of the
        /// same object sees the changes.
        /// </summary>
        [Parameter]
        public Watermark.Shared.Models.WMCanvas canvas { get; set; }

        /// <summary>
        /// Tab values and labels in display order. They must match the MTabItem values in
        /// BuildRenderTree.
        /// </summary>
        List<string> tabs = new List<string> { "大纲", "画布", "画幅", "图层" };

        /// <summary>
        /// Preview strings keyed by "default" or by a container's or logo's ID. Each value is
        /// whatever the JS function byteToUrl returned for that image's bytes. It is public but not
        /// a parameter, and the same object is handed to ImageSelect and DesignConfigurationLayers.
        /// </summary>
        public ConcurrentDictionary<string, string> ImagesBase64 { get; set; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Used only to show the error message when loading the previews fails.
        /// </summary>
        [Inject]
        Masa.Blazor.IPopupService? PopupService { get; set; }

        /// <summary>
        /// Asks the host for a new base image and returns a file path. A null or empty result, or
        /// no handler at all, leaves everything as it was.
        /// </summary>
        [Parameter]
        public Func<Task<string>>? SelectDefaultImageEvt { get; set; }

        /// <summary>
        /// The logo whose picture is being chosen. SelectImage stores it before opening the dialog,
        /// and SelectLogoCallback changes it after the user picks, so it has to be set before the
        /// dialog raises OnClick.
        /// </summary>
        Watermark.Shared.Models.WMLogo Logo;

        /// <summary>
        /// The caller's change handler. It is passed on to EditComponentDialog, and
        /// SelectDefaultImage raises it with the canvas as sender after replacing default.jpg.
        /// </summary>
        [Parameter]
        public System.ComponentModel.PropertyChangedEventHandler? PropertyChanged { get; set; }

        /// <summary>
        /// Loads all stored pictures of the canvas into ImagesBase64 once, when the component
        /// starts. File bytes are first gathered into a local dictionary keyed like ImagesBase64,
        /// and then each entry is turned into a preview string through JS. Any exception on the way
        /// is shown as an error popup and stops the load, and entries already converted stay.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Without a canvas there is nothing to load, and the dictionary stays empty.
                if (canvas is null) return;
                var dic = new ConcurrentDictionary<string, byte[]>();

                // A missing ImageProperties is created here so that the base-image panels can bind
                // to its members.
                if (canvas.ImageProperties is null)
                {
                    canvas.ImageProperties = new Watermark.Shared.Models.WMImage();
                }

                // The base image of a template is default.jpg in the folder named after the canvas
                // ID, and it is stored under the key "default".
                var f = Path.Combine(Watermark.Shared.Models.Global.AppPath.TemplatesFolder, canvas.ID, "default.jpg");

                Watermark.Shared.Models.Global.ImageFile2Base64(dic, f, "default");

                // Paths built by plain concatenation rely on TemplatesFolder ending in a directory
                // separator, because the canvas ID is appended to it directly. The other handlers
                // build template paths the same way.
                var folder = Watermark.Shared.Models.Global.AppPath.TemplatesFolder + canvas.ID + Path.DirectorySeparatorChar;
                // A child may carry its own picture, which is loaded under the child's ID when its
                // Path is not empty. Its controls are searched for logos two levels deep: logos
                // directly in the child, and logos inside a container that sits in the child.
                // Deeper containers are not searched.
                canvas.Children.ForEach(c =>
                {
                    if (!string.IsNullOrEmpty(c.Path))
                    {
                        Watermark.Shared.Models.Global.ImageFile2Base64(dic, folder + c.Path, c.ID);
                    }
                    c.Controls.ForEach(x =>
                    {
                        if (x is Watermark.Shared.Models.WMLogo logo)
                        {
                            // Logos are keyed by their own ID, the same key that
                            // SelectLogoCallback writes.
                            Watermark.Shared.Models.Global.ImageFile2Base64(dic, folder + logo.Path, logo.ID);
                        }
                        else if (x is Watermark.Shared.Models.WMContainer wmContainer)
                        {
                            wmContainer.Controls.ForEach(z =>
                            {
                                if (z is Watermark.Shared.Models.WMLogo nestedLogo)
                                {
                                    Watermark.Shared.Models.Global.ImageFile2Base64(dic, folder + nestedLogo.Path, nestedLogo.ID);
                                }
                            });
                        }
                    });
                });
                // The conversions run one after another. Blazor renders once when this method
                // first yields and again when it finishes, so the previews appear together after
                // the last conversion.
                foreach (var item in dic)
                {
                    ImagesBase64[item.Key] = await JSRuntime.InvokeAsync<string>("byteToUrl", item.Value);
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown with the Error alert type. The panel still renders
                // with whatever previews were loaded before the failure.
                Common.ShowMsg(PopupService, ex.Message, Masa.Blazor.AlertTypes.Error);
            }
        }

        /// <summary>
        /// Used for the byteToUrl calls that turn image bytes into preview strings.
        /// </summary>
        [Inject]
        IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Each entry must have the form "number:number", because LengthWidthRatioChanged splits it
        /// on the colon.
        /// </summary>
        List<string> Ratios = new() { "16:9", "9:16", "1:1", "4:3", "3:4", "2:1", "1:2", "3:2", "2:3" };

        /// <summary>
        /// Replaces the base image. It asks the host for a file, decodes it, applies its
        /// orientation, writes a thumbnail as default.jpg in the template folder, and then reloads
        /// the preview from that written file. It is async void, so the caller's EventCallback does
        /// not wait for it.
        /// </summary>
        private async void SelectDefaultImage()
        {
            if (SelectDefaultImageEvt is null) return;
            // A null or empty path is treated as no choice, and nothing is changed.
            var f = await SelectDefaultImageEvt();
            if (string.IsNullOrEmpty(f)) return;
            var dic = new ConcurrentDictionary<string, byte[]>();

            var p = Watermark.Shared.Models.Global.AppPath.TemplatesFolder + canvas!.ID + Path.DirectorySeparatorChar + "default.jpg";

            // Decoding the same file twice is deliberate. AutoOrient takes the codec for the
            // orientation data and the decoded bitmap for the pixels. The result is written as a
            // thumbnail over any earlier default.jpg; a file that is no image changes nothing.
            using var bitmap = SkiaSharp.SKBitmap.Decode(f);
            if (bitmap is null) return;
            using var codec = SkiaSharp.SKCodec.Create(f);
            using var orientedBitmap = Watermark.Shared.Models.WatermarkHelper.AutoOrient(codec, bitmap);
            Watermark.Shared.Models.Global.WriteThumbnailImage(orientedBitmap, p);
            // The preview is read back from the written thumbnail, not from the picked file, so it
            // shows exactly what is stored.
            Watermark.Shared.Models.Global.ImageFile2Base64(dic, p, "default");
            // dic holds only what this single ImageFile2Base64 call added. First throws
            // InvalidOperationException if that call added nothing.
            ImagesBase64["default"] = await JSRuntime.InvokeAsync<string>("byteToUrl", dic.First().Value);

            // Needed because the EventCallback's own re-render ran when this method first awaited,
            // before the preview was replaced.
            StateHasChanged();
            // default.jpg 换了但模型属性没变：通知设计器刷新预览图
            PropertyChanged?.Invoke(canvas, new System.ComponentModel.PropertyChangedEventArgs(nameof(canvas.ImageProperties)));

        }

        /// <summary>
        /// Deletes a container's picture file and clears its Path and its preview. The file is the
        /// container's Path inside the template folder. If that file does not exist, nothing
        /// changes, not even Path or the preview. An empty Path points at the folder itself, for
        /// which File.Exists returns false.
        /// </summary>
        void RemoveImage(Watermark.Shared.Models.WMContainer container)
        {
            var file = Watermark.Shared.Models.Global.AppPath.TemplatesFolder + canvas!.ID + Path.DirectorySeparatorChar + container.Path;
            if (File.Exists(file))
            {
                File.Delete(file);
                container.Path = string.Empty;
                ImagesBase64.Remove(container.ID, out _);
            }
        }

        /// <summary>
        /// Host callback for choosing a container picture. The code after the call reads
        /// mContainer.Path and expects the callback to leave the chosen file's full path there, or
        /// an empty string for no choice. It must be set whenever the layers tab can raise
        /// SelectImageEvt.
        /// </summary>
        [Parameter]
        public Func<Watermark.Shared.Models.WMContainer, Task>? SelectContainer { get; set; }

        /// <summary>
        /// Routes an image request from the layers tab by control type. A logo opens the logo store
        /// dialog, and a container asks the host for a file and stores a thumbnail copy. Other
        /// control types do nothing.
        /// </summary>
        private async void SelectImage(Watermark.Shared.Models.IWMControl ctrl)
        {
            if (ctrl is Watermark.Shared.Models.WMLogo logo)
            {
                // The rest of a logo pick happens in SelectLogoCallback, which reads this field.
                Logo = logo;
                showLogoStore = true;
            }
            else if (ctrl is Watermark.Shared.Models.WMContainer mContainer)
            {
                // The earlier file name is kept so that it can be restored when the new file turns
                // out to be no image.
                var oldPath = mContainer.Path;
                await SelectContainer!(mContainer);
                // An empty Path after the callback ends the pick, and Path is left empty.
                if (string.IsNullOrEmpty(mContainer.Path)) return;

                // Only the file name of the picked path is kept. The thumbnail therefore lands in
                // the template folder under that name and replaces any file already there with the
                // same name, such as an earlier pick of another photo with the same name.
                var p = Watermark.Shared.Models.Global.AppPath.TemplatesFolder + canvas!.ID + Path.DirectorySeparatorChar + Path.GetFileName(mContainer.Path);

                using var bitmap = SkiaSharp.SKBitmap.Decode(mContainer.Path);
                // A file that is no image keeps the container's earlier picture.
                if (bitmap is null) { mContainer.Path = oldPath; return; }

                using var codec = SkiaSharp.SKCodec.Create(mContainer.Path);
                using var orientedBitmap = Watermark.Shared.Models.WatermarkHelper.AutoOrient(codec, bitmap);

                Watermark.Shared.Models.Global.WriteThumbnailImage(orientedBitmap, p);
                var dic = new ConcurrentDictionary<string, byte[]>();
                // The preview is read from the written thumbnail and keyed by the container's ID.
                Watermark.Shared.Models.Global.ImageFile2Base64(dic, p, mContainer.ID);
                // Path is shortened to the bare file name only after the full source path has been
                // used for decoding. From here on it is relative to the template folder, as
                // OnInitializedAsync and RemoveImage expect.
                mContainer.Path = Path.GetFileName(mContainer.Path);
                ImagesBase64[mContainer.ID] = await JSRuntime.InvokeAsync<string>("byteToUrl", dic.First().Value);
                // The callback's own render ran at the first await, before the new preview existed.
                StateHasChanged();
            }
        }

        /// <summary>
        /// 选择Logo后回调
        /// </summary>
        /// <param name="pair"></param>
        private async void SelectLogoCallback(KeyValuePair<string, string> pair)
        {
            // The pair's Key becomes the logo's Path. It is a bare file name, looked up in the
            // logo store here and in the template folder when the previews are loaded again.
            Logo.Path = pair.Key;

            // Source file in the shared logo store. The preview below is read from this file,
            // which has the same bytes as the copy made next.
            var p = Watermark.Shared.Models.Global.AppPath.LogoesFolder + Path.DirectorySeparatorChar + Logo.Path;
            // 复制进模板目录：重新打开设计页、编辑页和上传的模板包都从模板目录读 Logo
            var folder = Watermark.Shared.Models.Global.AppPath.TemplatesFolder + canvas!.ID;
            // CreateDirectory does nothing when the folder already exists, and File.Copy with
            // overwrite set to true replaces a logo of the same name already in the template
            // folder.
            Directory.CreateDirectory(folder);
            File.Copy(p, folder + Path.DirectorySeparatorChar + Logo.Path, true);
            var dic = new ConcurrentDictionary<string, byte[]>();
            Watermark.Shared.Models.Global.ImageFile2Base64(dic, p, Logo.ID);
            ImagesBase64[Logo.ID] = await JSRuntime.InvokeAsync<string>("byteToUrl", dic.First().Value);
            // Closing the dialog also removes LogoDialogContent from the tree on this render.
            showLogoStore = false;
            StateHasChanged();
        }

        /// <summary>
        /// Stores the picked ratio and, when it is not empty, resizes the canvas to a width of 6000
        /// pixels with the matching height. An empty value is stored as it is and leaves
        /// CustomWidth and CustomHeight unchanged.
        /// </summary>
        void LengthWidthRatioChanged(string v)
        {
            canvas!.LengthWidthRatio = v;
            if (string.IsNullOrEmpty(v)) return;
            var splits = v.Split(":");
            var width = Convert.ToDouble(splits[0]);
            var height = Convert.ToDouble(splits[1]);

            // Scales the ratio to a fixed width of 6000 px and derives the height from it. For
            // "4:3": unit = 6000 / 4 = 1500, so the width is 6000 and the height is 1500 × 3 =
            // 4500. For "16:9": 375 × 9 = 3375. The int cast truncates any fractional height.
            var unit = 6000 / width;
            canvas!.CustomWidth = 6000;
            // Portrait ratios give tall canvases. For "9:16", unit = 6000 / 9 ≈ 666.67, and the
            // height is 10666 after truncation. For "1:2", the height is 6000 × 2 = 12000.
            canvas!.CustomHeight = (int)(unit * height);
        }

        /// <summary>
        /// 是否显示Logo选择窗口
        /// </summary>
        bool showLogoStore;
    }
}
