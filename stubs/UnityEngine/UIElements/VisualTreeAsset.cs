// Stand-in for UnityEngine.UIElements.VisualTreeAsset, StyleSheet and the styleSheets set
// (UnityEngine.UIElementsModule). A .uxml file is parsed as plain XML: elements by tag (local name), the
// attributes name, class, text, label, title, value, low-value, high-value, picking-mode, tooltip,
// focusable, enabled and an inline style with display, visibility, position, flex-direction, opacity,
// left, top, width, height. Unknown tags become VisualElement; Style is ignored; Template/Instance work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject
    {
        private XElement _uxml;
        private string _path;

        // Called by the Resources loader for .uxml files; null when the file is missing.
        internal static VisualTreeAsset LoadFromFile(string fullPath)
        {
            if (!File.Exists(fullPath))
            {
                return null;
            }

            var asset = CreateInstance<VisualTreeAsset>();
            asset.name = Path.GetFileNameWithoutExtension(fullPath);
            asset._path = Path.GetFullPath(fullPath);
            asset._uxml = XDocument.Load(fullPath).Root;
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer(name);
            CloneTree(container);
            return container;
        }

        public TemplateContainer CloneTree() => Instantiate();

        // Adds the file's top-level elements to target.
        public void CloneTree(VisualElement target)
        {
            if (_uxml == null || target == null)
            {
                return;
            }

            var templates = _uxml.Elements().Where(x => x.Name.LocalName == "Template")
                .ToDictionary(x => (string)x.Attribute("name") ?? "", x => (string)x.Attribute("src") ?? (string)x.Attribute("path"));
            foreach (var x in _uxml.Elements())
            {
                Build(x, target, templates);
            }
        }

        private void Build(XElement x, VisualElement parent, Dictionary<string, string> templates)
        {
            var tag = x.Name.LocalName;
            if (tag is "Style" or "Template" or "AttributeOverrides")
            {
                return;
            }

            VisualElement element = tag switch
            {
                "Label" => new Label(),
                "Button" => new Button(),
                "Toggle" => new Toggle(),
                "ProgressBar" => new ProgressBar(),
                "ScrollView" => new ScrollView(),
                "Image" => new Image(),
                "TextElement" => new TextElement(),
                "TemplateContainer" or "Instance" => new TemplateContainer((string)x.Attribute("template")),
                _ => new VisualElement(),
            };
            if (tag == "Instance" && templates.TryGetValue(((TemplateContainer)element).templateId ?? "", out var src))
            {
                LoadFromFile(ResolveTemplate(src))?.CloneTree(element);
            }

            foreach (var attribute in x.Attributes())
            {
                Apply(element, attribute.Name.LocalName, attribute.Value);
            }

            parent.Add(element);
            foreach (var child in x.Elements())
            {
                Build(child, element, templates);
            }
        }

        // "project://database/Assets/...uxml?fileID=..", "/Assets/...", or a path next to this file.
        private string ResolveTemplate(string src)
        {
            src = src.Split('?')[0];
            var assets = src.IndexOf("Assets/", StringComparison.Ordinal);
            var marker = Path.DirectorySeparatorChar + "Assets" + Path.DirectorySeparatorChar;
            var projectRoot = _path.LastIndexOf(marker, StringComparison.Ordinal);
            return assets >= 0 && projectRoot >= 0
                ? Path.Combine(_path[..(projectRoot + 1)], src[assets..])
                : Path.Combine(Path.GetDirectoryName(_path) ?? "", src);
        }

        private static void Apply(VisualElement element, string key, string value)
        {
            switch (key)
            {
                case "name":
                    element.name = value;
                    break;
                case "class":
                    foreach (var c in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        element.AddToClassList(c);
                    }

                    break;
                case "text" when element is TextElement t:
                    t.text = value;
                    break;
                case "text" when element is Toggle toggle:
                    toggle.text = value;
                    break;
                case "label" when element is Toggle toggle:
                    toggle.label = value;
                    break;
                case "title" when element is ProgressBar bar:
                    bar.title = value;
                    break;
                case "value" when element is Toggle toggle:
                    toggle.SetValueWithoutNotify(bool.TryParse(value, out var on) && on);
                    break;
                case "value" when element is ProgressBar bar:
                    bar.value = Number(value);
                    break;
                case "low-value" when element is ProgressBar bar:
                    bar.lowValue = Number(value);
                    break;
                case "high-value" when element is ProgressBar bar:
                    bar.highValue = Number(value);
                    break;
                case "picking-mode":
                    element.pickingMode = Enum.Parse<PickingMode>(value, true);
                    break;
                case "tooltip":
                    element.tooltip = value;
                    break;
                case "focusable":
                    element.focusable = bool.TryParse(value, out var focusable) && focusable;
                    break;
                case "enabled":
                    element.SetEnabled(!bool.TryParse(value, out var enabled) || enabled);
                    break;
                case "style":
                    ApplyStyle(element.style, value);
                    break;
            }
        }

        private static void ApplyStyle(IStyle style, string css)
        {
            foreach (var declaration in css.Split(';'))
            {
                var parts = declaration.Split(':', 2);
                if (parts.Length < 2)
                {
                    continue;
                }

                var value = parts[1].Trim().ToLowerInvariant();
                switch (parts[0].Trim().ToLowerInvariant())
                {
                    case "display":
                        style.display = value == "none" ? DisplayStyle.None : DisplayStyle.Flex;
                        break;
                    case "visibility":
                        style.visibility = value == "hidden" ? Visibility.Hidden : Visibility.Visible;
                        break;
                    case "position":
                        style.position = value == "absolute" ? Position.Absolute : Position.Relative;
                        break;
                    case "flex-direction":
                        style.flexDirection = value switch
                        {
                            "row" => FlexDirection.Row,
                            "row-reverse" => FlexDirection.RowReverse,
                            "column-reverse" => FlexDirection.ColumnReverse,
                            _ => FlexDirection.Column,
                        };
                        break;
                    case "opacity":
                        style.opacity = Number(value);
                        break;
                    case "left":
                        style.left = ParseLength(value);
                        break;
                    case "top":
                        style.top = ParseLength(value);
                        break;
                    case "width":
                        style.width = ParseLength(value);
                        break;
                    case "height":
                        style.height = ParseLength(value);
                        break;
                }
            }
        }

        private static StyleLength ParseLength(string value) =>
            value == "auto" ? StyleKeyword.Auto
            : value.EndsWith("%") ? Length.Percent(Number(value.TrimEnd('%')))
            : new StyleLength(Number(value.Replace("px", "")));

        private static float Number(string value) =>
            float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f;
    }

    /// <summary>
    /// Holds no rules in this stub; Unity's StyleSheet carries parsed USS rules.
    /// </summary>
    public class StyleSheet : ScriptableObject
    {
    }

    public sealed class VisualElementStyleSheetSet
    {
        private readonly List<StyleSheet> _sheets = new();

        /// <summary>
        /// Sheets are only stored and never affect any element's style. Unity applies their rules
        /// to the elements they match.
        /// </summary>
        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet != null && !_sheets.Contains(styleSheet))
            {
                _sheets.Add(styleSheet);
            }
        }
    }
}
