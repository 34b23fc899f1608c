using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace WindowComponents
{
    /// <summary>
    /// Base of the object window's sections: a mini title over one text line per value. Read runs
    /// on the model thread and fills plain strings; only those strings reach the render thread. A
    /// section whose component the object lacks stays hidden.
    /// </summary>
    public abstract class Section : Layout, IWindowComponent
    {
        List<TextWrapper> lines = new List<TextWrapper>();

        protected abstract string titleKey { get; }

        protected abstract bool Has(ObjectData o);

        protected abstract void Read(ObjectData o, List<string> values);

        public override void CreateUI()
        {
            base.CreateUI();
            Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(11, 11, 5, 5).Width(295f);
            OpenStyle(StyleSheet.MiniTitle);
            Add<TextWrapper>().Text(SS.Get(titleKey)).Alignment(TextAlignmentOptions.MidlineLeft).Height(30f).Finish();
            CloseStyle();
            gameObject.SetActive(false);
        }

        public override void Style()
        {
            base.Style();
        }

        public virtual void UpdateValues(ObjectData o)
        {
            if (!Has(o))
            {
                RenderThread.Do(() => gameObject.SetActive(false));
                return;
            }
            var values = new List<string>();
            Read(o, values);
            RenderThread.Do(() => Show(values));
        }

        /// <summary>
        /// Lines are added on demand and surplus lines are hidden, never destroyed.
        /// </summary>
        void Show(List<string> values)
        {
            gameObject.SetActive(true);
            for (int i = 0; i < Mathf.Max(values.Count, lines.Count); i++)
            {
                if (i == lines.Count)
                {
                    OpenStyle(StyleSheet.Global);
                    OpenStyle(StyleSheet.GameUI);
                    OpenStyle(StyleSheet.Window);
                    TextWrapper line = Add<TextWrapper>();
                    line.Alignment(TextAlignmentOptions.MidlineLeft).Height(24f).Finish();
                    lines.Add(line);
                    CloseStyle();
                    CloseStyle();
                    CloseStyle();
                }
                lines[i].gameObject.SetActive(i < values.Count);
                if (i < values.Count)
                {
                    lines[i].Text(values[i]);
                }
            }
        }

        public virtual void PostDismiss()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// One value line: the label's string followed by the value, e.g. "Salary: 40".
        /// </summary>
        protected static string Line(string labelKey, object value)
        {
            return SS.Get(labelKey) + ": " + value;
        }
    }
}
