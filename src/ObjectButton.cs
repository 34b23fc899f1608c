/*
 * Grid button that shows one Data entry as an image, a model or nothing, plus a name, mood face,
 * mood bar and optional highlight border. SetData applies an entry and skips all work when it
 * equals the current one by value. The click and hover wrappers read the data field only when
 * fired, so a pooled button reports whatever entry it holds at that moment. Data also supplies the
 * sort key and value equality that a grid uses to order and reuse buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectButton : FlatModelButton
{
    public Data data;
    public BarIcon face;
    public MoodBar moodBar;
    public ImageWrapper image;
    public ImageWrapper border;
    ColorBlock origColorBlock;
    /// <summary>
    /// Colors for the standalone image, taken from the entry in SetData and applied on hover.
    /// </summary>
    ColorBlock imageBlock;

    public ObjectButton() { }

    public override void CreateUI()
    {
        base.CreateUI();

        SoundId("object_button");
        AddFaceAndBar();
        Add(out image).Anchor(UIAnchor.Center).Finish();
    }

    public override void Style()
    {
        origColorBlock = style.buttonColorBlock;
        base.Style();
    }

    public ObjectButton OnClick(System.Action<ObjectData> onClick)
    {
        if (onClick != null)
            OnClick(new System.Action(() => { onClick(data.o); }));
        return this;
    }

    public ObjectButton OnClickFullData(System.Action<Data> onClick)
    {
        if (onClick != null)
            OnClick(new System.Action(() => { onClick(data); }));
        return this;
    }

    public ObjectButton OnRightClick(System.Action<ObjectData> onClick)
    {
        if (onClick != null)
            OnRightClick(new System.Action(() => { onClick(data.o); }));
        return this;
    }

    public ObjectButton OnHoverOver(System.Action<ObjectData> onHoverOver)
    {
        if (onHoverOver != null)
            OnHoverOver(() => 
            { 
                onHoverOver(data.o);
                // Only an image that SetData has shown gets tinted, with the entry's highlighted
                // color; hover-out restores its normal color.
                if (image.gameObject.activeSelf)
                    image.Color(imageBlock.highlightedColor);
            });
        return this;
    }

    public ObjectButton OnHoverOut(System.Action<ObjectData> onHoverOut)
    {
        if (onHoverOut != null)
            OnHoverOut(() => 
            { 
                onHoverOut(data.o);
                if (image.gameObject.activeSelf)
                    image.Color(imageBlock.normalColor);
            });
        return this;
    }

    ObjectButton AddFaceAndBar()
    {
        OpenStyle(StyleSheet.MoodFace);
        // Anchors the face to a box in the upper-right corner area.
        Add(out face).Anchor(new Vector2(0.654f, 0.654f), new Vector2(0.976f, 0.976f)).Pivot(UIAnchor.NorthEast).Width(15).Height(15).Finish();
        face.Offset(0, 0, 0, 0);
        CloseStyle();

        OpenStyle(StyleSheet.MoodBar);
        layout.Add(out moodBar).Anchor(UIAnchor.WestStretch).Height(2).Finish();
        CloseStyle();

        return this;
    }

    internal ObjectButton RemoveText()
    {
        Destroy(textWrapper.gameObject);
        return this;
    }

    public void SetData(Data d)
    {
        // Uses Data's value equality, so an equal copy leaves the button untouched.
        if (data == d)
            return;

        data = d;


        if(textWrapper != null)
        {
            // With no name and hideText false, the label keeps whatever text and visibility it had
            // before.
            if (data.name != null)
            {
                textWrapper.gameObject.SetActive(true);
                Text(data.name);
            }
            else if (data.hideText)
            {
                textWrapper.gameObject.SetActive(false);
            }
        }

        // The visual source is chosen in order: explicit image, then the object's model, then the
        // spec's model, else nothing. Clear runs whenever no model is shown.
        if (data.image != null)
        {
            this.image.gameObject.gameObject.SetActive(true);
            this.image.Image(data.image);
            imageBlock = data.imageBlock;
            image.Color(imageBlock.normalColor);
            Clear();
        }
        else if (data.o != null)
        {
            this.image.gameObject.gameObject.SetActive(false);
            Model(data.o);
        }
        else if (data.spec != null)
        {
            this.image.gameObject.gameObject.SetActive(false);
            Model(data.spec.id);
        }
        else
        {
            this.image.gameObject.gameObject.SetActive(false);
            Clear();
        }

        if (d.desaturate)
        {
            Desaturate();
        }
        else
        {
            Resaturate();
        }

        face.SetValue(data.mood, data.showFace, data.o);
        moodBar.SetMood(data.mood);

        // An alpha of 0 counts as unset and gives a fully opaque background; any other value, such
        // as 0.5, is applied as is.
        if (data.alpha != 0)
            background.color = background.color.SetAlpha(data.alpha);
        else
            background.color = background.color.SetAlpha(1);

        if (data.highlight)
        {
            // The border is created on first use and afterwards only shown or hidden.
            if(border == null)
            {
                Add(out border).SetBorderOnly(true).Image("1pxborder").Color(Utility.ColorFromHex(0xFFAE00FF)).Anchor(UIAnchor.Center).Finish();
            }
            else
            {
                border.gameObject.SetActive(true);
            }
        }
        else if(border != null)
        {
            border.gameObject.SetActive(false);
        }
    }

    public static ColorBlock AddHighlight(ColorBlock colorBlock)
    {
        // Copies the block with the normal color at 30% alpha and multiplier 1; the disabled color
        // and fade duration keep the struct defaults.
        return new ColorBlock() { normalColor = colorBlock.normalColor.SetAlpha(0.3f), highlightedColor = colorBlock.highlightedColor, pressedColor = colorBlock.pressedColor, colorMultiplier = 1 };
    }

    /// <summary>
    /// Value that describes one grid entry; the constructors fill name, id and mood from an object,
    /// a spec or plain text.
    /// </summary>
    public class Data : System.IEquatable<object>
    {
        public string name;
        public string id;
        public ObjectData o;
        public int mood;
        public bool showFace;
        public ObjectSpec spec;
        public bool desaturate;
        public int manualOrder;
        public string image;
        public bool hideText;
        public float alpha;
        public bool highlight;
        public UnityEngine.UI.ColorBlock imageBlock;

        public Data() { }

        public Data(ObjectData o)
        {
            this.o = o;
            this.name = o.name;
            this.id = o.specId;
            this.mood = o.Get<int>(Events.GetBarValue);
        }

        public Data(ObjectSpec spec)
        {
            this.spec = spec;
            this.name = SS.Get(spec.id);
            this.id = spec.id;
        }

        public Data(string text)
        {
            this.name = text;
        }

        /// <summary>
        /// Builds a string sort key. A nonzero manual order wins, padded to nine digits so text
        /// order matches number order: 42 gives 000000042, which sorts before 1000's 000001000.
        /// Entries without an object get z plus name, staff sort by hire tick, and other objects by
        /// first tag plus spec id.
        /// </summary>
        internal string GetOrder()
        {
            if (manualOrder != 0)
                return manualOrder.ToString("000000000");
            if (o == null)
                return "z" + name;
            if (o.staff != null)
                return o.staff.dayTickHired.ToString("000000000");
            string id = o.GetSpec().tags[0] + o.specId;
            // Animals below full health get a prefix of a and their whole health percent, e.g.
            // 0.45 health gives a45 followed by the tag and spec id.
            if (o.animal != null && o.animal.GetPercentageHealth() < 1f)
                return "a" + (int)(o.animal.GetPercentageHealth() * 100) + id;
            return id;
        }

        public override bool Equals(object other)
        {
            if (other == null)
                return false;

            // Precondition: other must be a Data, since any other type makes the cast throw.
            Data d = (Data)other;
            return Equals(name, d.name) && Equals(id, d.id) && Equals(spec, d.spec) && Equals(o, d.o) && Equals(mood, d.mood) && Equals(showFace, d.showFace) && Equals(desaturate, d.desaturate) 
                && Equals(manualOrder, d.manualOrder) && Equals(image, d.image) && Equals(hideText, d.hideText) && Equals(alpha, d.alpha) && Equals(highlight, d.highlight) && Equals(imageBlock, d.imageBlock);
        }

        internal void SetManualOrder(int manualOrder)
        {
            this.manualOrder = manualOrder;
        }

        /// <summary>
        /// Combines the same fields that Equals compares, so equal entries hash alike; the sums can
        /// overflow and wrap in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            // A null name, id or image adds zero.
            return 937 * (name != null ? name.GetHashCode() : 0) + 123425 * (id != null ? id.GetHashCode() : 0) + (o != null ? 27644437 * o.uid : 3740273) + (spec != null ? 38167924 * spec.id.GetHashCode() : 12937) + 83619 * mood + (showFace ? 122332 : 0) + (desaturate ? 14081 : 0) + 5488 * manualOrder + (image != null ? image.GetHashCode() : 0) + (hideText ? 27 : 46) + (int)(alpha * 1470) + (highlight ? 583 : 3561) + imageBlock.GetHashCode();
        }

        public static bool operator ==(Data x, Data y)
        {
            // Casting to object avoids calling this operator again; with either side null, the
            // result is true only when both are null.
            if ((object)x == null || (object)y == null)
                return object.Equals(x, y);
            return x.Equals(y);
        }

        public static bool operator !=(Data x, Data y)
        {
            return !(x == y);
        }
    }
}
