/*
 * Defines one full-width table row of fixed height holding a single text label, which SetData
 * fills from a Data value. Data pairs the text with an integer order. CompareTo ranks by order
 * alone, while Equals needs both order and text to match.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ThoughtRow : BackgroundImage
{
    TextWrapper eventText;

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.LeftStretch);
        Height(58);
        OpenStyle(StyleSheet.FoodChart)
        .Add<TextWrapper>(out eventText)
            .Alignment(TextAlignmentOptions.MidlineLeft)
            .Margin(30, 30, 0, 0)
            .Anchor(UIAnchor.MiddleStretch)
        .Finish()
        .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public void SetData(Data d)
    {
        eventText.Text(d.text);
    }

    public void PostDismiss()
    {

    }

    public class Data : IComparable<Data>, IEquatable<Data>
    {
        public int order;
        public string text;

        Data() { }
        public Data(string text, int order)
        {
            this.text = text;
            this.order = order;
        }

        /// <summary>
        /// Compares order only, so rows with equal order have no defined relative position under
        /// List.Sort.
        /// </summary>
        public int CompareTo(Data other)
        {
            if (order > other.order)
            {
                return 1;
            }
            else if (order < other.order)
            {
                return -1;
            }
            return 0;
        }

        public bool Equals(Data other)
        {
            if (other == null)
                return false;
            return order == other.order && text == other.text;
        }

        /// <summary>
        /// Mixes order and the text hash with the 17/23 multiply-add pattern, so values that Equals
        /// matches hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;
            hash = hash * 23 + order;
            hash = hash * 23 + text.GetHashCode();
     
            return hash;
        }
    }
}
