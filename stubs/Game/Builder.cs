// Stand-in for the game's panel builder: it records the controls that a mod adds instead of
// drawing them, and lets each be used as a player would (pick, type, click).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UI.Builder
{
    public class UIControl(string kind, string label)
    {
        public string Kind { get; } = kind;
        public string Label { get; internal set; } = label;
        public List<string> Options { get; internal set; } = [];
        public string Text { get; internal set; } = "";
        public bool Disabled { get; private set; }
        internal string Pattern = "";
        internal Action<int>? OnPick;
        internal Action<string>? OnType;
        internal Action? OnClick;
        internal UIPanelBuilder? Section;

        public UIControl Disable(bool disable)
        {
            Disabled = disable;
            return this;
        }

        public void Pick(int index)
        {
            Text = Options[index];
            OnPick?.Invoke(index);
        }

        /// <summary>
        /// The text is taken only when the whole of it matches the field's pattern.
        /// </summary>
        public bool Type(string text)
        {
            if (OnType == null || !Regex.IsMatch(text, $"^(?:{Pattern})$"))
            {
                return false;
            }
            Text = text;
            OnType(text);
            return true;
        }

        public void Click()
        {
            if (!Disabled)
            {
                OnClick?.Invoke();
            }
        }

        public override string ToString() => $"{Kind} '{Label}'"
            + (Options.Count > 0 ? $" [{string.Join(", ", Options)}]" : "")
            + (Kind is "dropdown" or "input" ? $" = {Text}" : "")
            + (Disabled ? " (disabled)" : "");
    }

    public class UIPanelBuilder(Action<UIPanelBuilder> closure)
    {
        private readonly List<UIControl> controls = [];

        /// <summary>
        /// Every control in the order shown, those of sections after the section's own entry.
        /// </summary>
        public List<UIControl> Controls => controls.SelectMany(c => new[] { c }.Concat(c.Section?.Controls ?? [])).ToList();

        public void Rebuild()
        {
            controls.Clear();
            closure(this);
        }

        private UIControl Add(UIControl control)
        {
            controls.Add(control);
            return control;
        }

        public UIControl AddField(string label, UIControl control)
        {
            control.Label = label;
            return control;
        }

        public UIControl AddDropdown(List<string> options, int selected, Action<int> onSelect) =>
            Add(new UIControl("dropdown", "") { Options = options, Text = options[selected], OnPick = onSelect });

        public UIControl AddInputFieldValidated(string text, Action<string> onChange, string pattern, string? placeholder, int? characterLimit) =>
            Add(new UIControl("input", "") { Text = text, OnType = onChange, Pattern = pattern });

        public UIControl AddButton(string text, Action onClick) => Add(new UIControl("button", text) { OnClick = onClick });

        public UIControl AddLabel(string text) => Add(new UIControl("label", text));

        public UIControl AddSection(string title, Action<UIPanelBuilder> closure)
        {
            var section = new UIPanelBuilder(closure);
            section.Rebuild();
            return Add(new UIControl("section", title) { Section = section });
        }
    }
}
