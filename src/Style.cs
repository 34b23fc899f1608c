/*
 * Holds a sparse set of UI appearance settings (font, material, colors, color blocks, spacing,
 * caps, sound id), where each setting stays null until a chaining Set method fills it. Each getter
 * returns its own value when set and otherwise calls UIKit.GetNextStyle and reads the same
 * property on that style, so a lookup walks UIKit's style stack from the current position toward
 * older styles and throws once the stack is exhausted. GetNextStyle advances one counter shared by
 * every Style, so the counter should be reset with UIKit.GetFirstStyle or ResetStyleNumber before
 * each property is resolved; otherwise a fallback starts below where the previous lookup stopped.
 * Fonts and materials are loaded from Resources on first use and cached in static dictionaries
 * keyed by full path, and integer colors are read as 0xRRGGBBAA by ColorFromHex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Style
{
    /// <summary>
    /// Set by UIKit.AddStyle to the key the style is registered under; here it only appears in
    /// exception messages.
    /// </summary>
    public string name;

    /// <summary>
    /// Shared by every Style and keyed by the full resource path. A failed load is stored as null,
    /// so a bad path throws on every later read without calling Resources.Load again.
    /// </summary>
    private static Dictionary<string, TMP_FontAsset> fonts = new Dictionary<string, TMP_FontAsset>();
    /// <summary>
    /// Keyed by resolved font path plus material name, with the same null caching as the font
    /// table.
    /// </summary>
    private static Dictionary<string, Material> fontMaterials = new Dictionary<string, Material>();
    /// <summary>
    /// These three lookup tables are static, so every Style instance reads the same entries.
    /// </summary>
    private static Dictionary<string, int> intValues = new Dictionary<string, int>();
    private static Dictionary<string, float> floatValues = new Dictionary<string, float>();
    private static Dictionary<string, Color> colorValues = new Dictionary<string, Color>();

    /// <summary>
    /// A null field means the setting is not set on this style, and the matching getter defers to
    /// the next style on the stack.
    /// </summary>
    private string _fontPath;
    private string _fontMaterial;
    private Color? _fontColor;
    private float? _fontSize;
    private int? _maxFontSize;
    private int? _buttonBorder;
    private float? _charSpacing;
    private float? _wordSpacing;
    private ColorBlock? _buttonColorBlock;
    private ColorBlock? _fontColorBlock;
    private ColorBlock? _iconColorBlock;
    private bool? _fontBold;
    private bool? _fontWrap;
    private bool? _fontSmallCaps;
    private bool? _fontAllCaps;
    private Color? _backgroundColor;
    private Color? _foregroundColor;
    private Color? _toggleOnColor;
    private Color? _counterToggleOnColor;
    private string _soundId;

    public Style()
    {
    }

    /// <summary>
    /// Allows chained construction, for example Style.New().SetFontSize(32).SetFontBold().
    /// </summary>
    public static Style New()
    {
        return new Style();
    }

    // Font
    public TMP_FontAsset font
    {
        get {
            TMP_FontAsset asset;
            // Reading fontPath may itself fall back to a lower style, which advances UIKit's
            // shared style counter.
            string fullFontPath = fontPath;
            if (!fonts.TryGetValue(fullFontPath, out asset)) {
                asset = Resources.Load<TMP_FontAsset>(fullFontPath);
                fonts[fullFontPath] = asset;
            }
            // Resources.Load gives null for a missing asset, and that null is already cached
            // above, so the exception names the style and path instead of failing later inside
            // text rendering.
            if (asset == null) {
                throw new Exception("Font is null, style name = " + name + ", font path = " + fullFontPath);
            }
            return asset;
        }
    }

    public TMP_FontAsset GetOverrideFont(string overrideFont) {
        TMP_FontAsset asset;
        // Keeps this style's own or inherited relative path but replaces the SS.Get("font") prefix
        // that fontPath would add with the caller's prefix. For example, prefix "Fonts/Alt/" with
        // raw path "Title" loads "Fonts/Alt/Title". It shares the fonts cache with the font
        // property.
        string fullFontPath = overrideFont + rawFontPath;
        if (!fonts.TryGetValue(fullFontPath, out asset)) {
            asset = Resources.Load<TMP_FontAsset>(fullFontPath);
            fonts[fullFontPath] = asset;
        }
        if (asset == null) {
            throw new Exception("Font is null, style name = " + name + ", font path = " + fullFontPath);
        }
        return asset;
    }
    public string fontPath
    {
        get {
            if (_fontPath == null) {
                return UIKit.GetNextStyle().fontPath;
            }
            // The prefix is joined at read time, so SetFont stores only the relative part. For
            // example, if SS.Get("font") yields "Fonts/" and _fontPath is "Body", the path is
            // "Fonts/Body".
            return SS.Get("font") + _fontPath;
        }
    }

    // Allows to get the font path of the typeface
    public string rawFontPath
    {
        // Same fallback rule as fontPath, but without the prefix; GetOverrideFont relies on this
        // to attach its own prefix.
        get {
            if (_fontPath == null) {
                return UIKit.GetNextStyle().rawFontPath;
            }
            return _fontPath;
        }
    }

    public Style SetFont(string fontPath)
    {
        _fontPath = fontPath;
        return this;
    }

    public Material fontMaterial
    {
        get {
            if (_fontMaterial == null) {
                return UIKit.GetNextStyle().fontMaterial;
            }
            Material material;
            // The material path is the resolved font path with the material name appended, so
            // "Fonts/Body" and " Outline" give "Fonts/Body Outline". When _fontPath is null,
            // fontPath consults a lower style here and moves the shared counter.
            string fullFontMaterialPath = fontPath + _fontMaterial;
            if (!fontMaterials.TryGetValue(fullFontMaterialPath, out material)) {
                material = Resources.Load<Material>(fullFontMaterialPath);
                fontMaterials[fullFontMaterialPath] = material;
            }
            if (material == null) {
                throw new Exception("Font material is null, style name = " + name + ", font path = " + fullFontMaterialPath);
            }
            return material;
        }
    }

    public Style SetFontMaterial(string fontMaterialPath)
    {
        _fontMaterial = fontMaterialPath;
        return this;
    }

    public Color fontColor
    {
        get {
            if (_fontColor == null) {
                return UIKit.GetNextStyle().fontColor;
            }
            return _fontColor.Value;
        }
    }

    /// <summary>
    /// The integer is read as 0xRRGGBBAA through ColorFromHex, and the Color overload stores the
    /// result.
    /// </summary>
    public Style SetFontColor(uint fontColor)
    {
        SetFontColor(ColorFromHex(fontColor));
        return this;
    }

    public Style SetFontColor(Color fontColor)
    {
        _fontColor = fontColor;
        return this;
    }

    public float scaledFontSize
    {
        get {
            if (_fontSize == null) {
                // Falls back to the next style's scaled size, so an inherited size is scaled only
                // once.
                return UIKit.GetNextStyle().scaledFontSize;
            }
            // Scaling happens on every read, so the result follows the current UIKit scales. For
            // example, 30 at 1280x720 with height scaling gives round(30 * 0.667) = 20.
            return UIKit.ScaleFont(_fontSize.Value);
        }
    }

    public float unscaledFontSize
    {
        get {
            if (_fontSize == null) {
                return UIKit.GetNextStyle().unscaledFontSize;
            }
            // Returns the design-resolution size as stored, without applying any screen scale.
            return _fontSize.Value;
        }
    }

    public Style SetFontSize(float fontSize)
    {
        _fontSize = fontSize;
        return this;
    }

    public int maxFontSize
    {
        get {
            if (_maxFontSize == null) {
                return UIKit.GetNextStyle().maxFontSize;
            }
            return _maxFontSize.Value;
        }
    }

    public Style SetMaxFontSize(int maxFontSize)
    {
        _maxFontSize = maxFontSize;
        return this;
    }

    public int buttonBorder
    {
        get {
            if (_buttonBorder == null) {
                return UIKit.GetNextStyle().buttonBorder;
            }
            return _buttonBorder.Value;
        }
    }

    public Style SetButtonBorder(int buttonBorder)
    {
        _buttonBorder = buttonBorder;
        return this;
    }

    public float charSpacing
    {
        get {
            if (_charSpacing == null) {
                return UIKit.GetNextStyle().charSpacing;
            }
            return _charSpacing.Value;
        }
    }

    public Style SetCharSpacing(float charSpacing)
    {
        _charSpacing = charSpacing;
        return this;
    }

    public float wordSpacing
    {
        get {
            if (_wordSpacing == null) {
                return UIKit.GetNextStyle().wordSpacing;
            }
            return _wordSpacing.Value;
        }
    }

    public Style SetWordSpacing(float wordSpacing)
    {
        _wordSpacing = wordSpacing;
        return this;
    }

    public ColorBlock buttonColorBlock
    {
        get {
            // The three ColorBlock properties fall back one style at a time, so a style can
            // override the button block while inheriting the font and icon blocks.
            if (_buttonColorBlock == null) {
                return UIKit.GetNextStyle().buttonColorBlock;
            }
            return _buttonColorBlock.Value;
        }
    }

    public ColorBlock fontColorBlock
    {
        get {
            if (_fontColorBlock == null) {
                return UIKit.GetNextStyle().fontColorBlock;
            }
            return _fontColorBlock.Value;
        }
    }

    public ColorBlock iconColorBlock
    {
        get {
            if (_iconColorBlock == null) {
                return UIKit.GetNextStyle().iconColorBlock;
            }
            return _iconColorBlock.Value;
        }
    }

    public bool fontBold
    {
        get {
            if (_fontBold == null) {
                return UIKit.GetNextStyle().fontBold;
            }
            return _fontBold.Value;
        }
    }

    /// <summary>
    /// Defaults to true, so SetFontBold() turns bold on; passing false overrides an inherited true.
    /// The other bool setters follow the same pattern.
    /// </summary>
    public Style SetFontBold(bool value = true)
    {
        _fontBold = value;
        return this;
    }

    public bool fontWrap
    {
        get {
            if (_fontWrap == null) {
                return UIKit.GetNextStyle().fontWrap;
            }
            return _fontWrap.Value;
        }
    }

    public Style SetFontWrap(bool value = true)
    {
        _fontWrap = value;
        return this;
    }

    public bool fontSmallCaps
    {
        get {
            if (_fontSmallCaps == null) {
                return UIKit.GetNextStyle().fontSmallCaps;
            }
            return _fontSmallCaps.Value;
        }
    }

    public Style SetFontSmallCaps(bool value = true)
    {
        _fontSmallCaps = value;
        return this;
    }

    public bool fontAllCaps
    {
        get {
            if (_fontAllCaps == null) {
                return UIKit.GetNextStyle().fontAllCaps;
            }
            return _fontAllCaps.Value;
        }
    }

    public Style SetFontAllCaps(bool value = true)
    {
        _fontAllCaps = value;
        return this;
    }

    public Style SetButtonColorBlock(uint? normalColor, uint? highlightedColor, uint? pressedColor)
    {
        // Calls .Value on each argument, so a null argument throws InvalidOperationException
        // instead of leaving the block unset.
        return SetButtonColorBlock(ColorFromHex(normalColor.Value), ColorFromHex(highlightedColor.Value), ColorFromHex(pressedColor.Value));
    }

    public Style SetButtonColorBlock(Color normalColor, Color highlightedColor, Color pressedColor)
    {
        // Uses the normal color as the disabled color, so disabled buttons look like idle ones
        // unless the six-parameter overload is used.
        return SetButtonColorBlock(normalColor, highlightedColor, pressedColor, normalColor);
    }

    public Style SetButtonColorBlock(
        Color normalColor, Color highlightedColor, Color pressedColor, Color disabledColor, float fadeDuration = 0f, float colorMultiplier = 1f)
    {
        // Builds a whole new block that replaces any earlier one, with no per-state merging. The
        // defaults are fadeDuration 0 (instant change) and colorMultiplier 1 (colors unchanged).
        ColorBlock buttonColorBlock = new ColorBlock();
        buttonColorBlock.normalColor = normalColor;
        buttonColorBlock.highlightedColor = highlightedColor;
        buttonColorBlock.pressedColor = pressedColor;
        buttonColorBlock.disabledColor = disabledColor;
        buttonColorBlock.fadeDuration = fadeDuration;
        buttonColorBlock.colorMultiplier = colorMultiplier;
        _buttonColorBlock = buttonColorBlock;

        return this;
    }

    public Style SetFontColorBlock(uint? normalColor, uint? highlightedColor, uint? pressedColor)
    {
        // Has the same null behavior and disabled-equals-normal rule as SetButtonColorBlock;
        // SetIconColorBlock below mirrors it as well.
        return SetFontColorBlock(ColorFromHex(normalColor.Value), ColorFromHex(highlightedColor.Value), ColorFromHex(pressedColor.Value));
    }

    public Style SetFontColorBlock(Color normalColor, Color highlightedColor, Color pressedColor)
    {
        return SetFontColorBlock(normalColor, highlightedColor, pressedColor, normalColor);
    }

    public Style SetFontColorBlock(
        Color normalColor, Color highlightedColor, Color pressedColor, Color disabledColor, float fadeDuration = 0f, float colorMultiplier = 1f)
    {
        ColorBlock fontColorBlock = new ColorBlock();
        fontColorBlock.normalColor = normalColor;
        fontColorBlock.highlightedColor = highlightedColor;
        fontColorBlock.pressedColor = pressedColor;
        fontColorBlock.disabledColor = disabledColor;
        fontColorBlock.fadeDuration = fadeDuration;
        fontColorBlock.colorMultiplier = colorMultiplier;
        _fontColorBlock = fontColorBlock;

        return this;
    }

    public Style SetIconColorBlock(uint? normalColor, uint? highlightedColor, uint? pressedColor)
    {
        return SetIconColorBlock(ColorFromHex(normalColor.Value), ColorFromHex(highlightedColor.Value), ColorFromHex(pressedColor.Value));
    }

    public Style SetIconColorBlock(Color normalColor, Color highlightedColor, Color pressedColor)
    {
        return SetIconColorBlock(normalColor, highlightedColor, pressedColor, normalColor);
    }

    public Style SetIconColorBlock(
        Color normalColor, Color highlightedColor, Color pressedColor, Color disabledColor, float fadeDuration = 0f, float colorMultiplier = 1f)
    {
        ColorBlock iconColorBlock = new ColorBlock();
        iconColorBlock.normalColor = normalColor;
        iconColorBlock.highlightedColor = highlightedColor;
        iconColorBlock.pressedColor = pressedColor;
        iconColorBlock.disabledColor = disabledColor;
        iconColorBlock.fadeDuration = fadeDuration;
        iconColorBlock.colorMultiplier = colorMultiplier;
        _iconColorBlock = iconColorBlock;

        return this;
    }

    public Color backgroundColor
    {
        get {
            if (_backgroundColor == null) {
                return UIKit.GetNextStyle().backgroundColor;
            }
            return _backgroundColor.Value;
        }
    }

    public Style SetBackgroundColor(uint backgroundColor)
    {
        SetBackgroundColor(ColorFromHex(backgroundColor));
        return this;
    }

    public Style SetBackgroundColor(Color backgroundColor)
    {
        _backgroundColor = backgroundColor;
        return this;
    }

    public Color foregroundColor
    {
        get {
            if (_foregroundColor == null) {
                return UIKit.GetNextStyle().foregroundColor;
            }
            return _foregroundColor.Value;
        }
    }

    public Style SetForegroundColor(uint foregroundColor)
    {
        SetForegroundColor(ColorFromHex(foregroundColor));
        return this;
    }

    public Style SetForegroundColor(Color foregroundColor)
    {
        _foregroundColor = foregroundColor;
        return this;
    }

    public Color toggleOnColor
    {
        get {
            if (_toggleOnColor == null) {
                return UIKit.GetNextStyle().toggleOnColor;
            }
            return _toggleOnColor.Value;
        }
    }

    public Style SetToggleOnColor(uint? toggleOnColor)
    {
        // A null argument throws on .Value; the counter toggle setter below does the same.
        SetToggleOnColor(ColorFromHex(toggleOnColor.Value));
        return this;
    }

    public Style SetToggleOnColor(Color toggleOnColor)
    {
        _toggleOnColor = toggleOnColor;
        return this;
    }

    public Color counterToggleOnColor
    {
        get {
            if (_counterToggleOnColor == null) {
                return UIKit.GetNextStyle().counterToggleOnColor;
            }
            return _counterToggleOnColor.Value;
        }
    }

    public Style SetCounterToggleOnColor(uint? counterToggleOnColor)
    {
        SetCounterToggleOnColor(ColorFromHex(counterToggleOnColor.Value));
        return this;
    }

    public Style SetCounterToggleOnColor(Color counterToggleOnColor)
    {
        _counterToggleOnColor = counterToggleOnColor;
        return this;
    }

    public string soundId
    {
        get {
            // Because null means unset, SetSoundId(null) removes this style's override and
            // restores inheritance from lower styles.
            if (_soundId == null) {
                return UIKit.GetNextStyle().soundId;
            }
            return _soundId;
        }
    }

    public Style SetSoundId(string value)
    {
        _soundId = value;
        return this;
    }

    public int GetIntValue(string id)
    {
        int value;
        // On a miss this asks the next style, which checks the same static table again. A key
        // absent from the table therefore walks the rest of the stack and ends in GetNextStyle's
        // exception; the float and color lookups behave the same way.
        if (!intValues.TryGetValue(id, out value)) {
            value = UIKit.GetNextStyle().GetIntValue(id);
        }
        return value;
    }

    public float GetFloatValue(string id)
    {
        float value;
        if (!floatValues.TryGetValue(id, out value)) {
            value = UIKit.GetNextStyle().GetFloatValue(id);
        }
        return value;
    }

    public Color GetColorValue(string id)
    {
        Color value;
        if (!colorValues.TryGetValue(id, out value)) {
            value = UIKit.GetNextStyle().GetColorValue(id);
        }
        return value;
    }

    public static Color ColorFromHex(long hex)
    {
        // Red is in the top byte and alpha in the lowest, and only the low 32 bits are read. For
        // example, 0x3366FFCC gives r=51, g=102, b=255, a=204. A six-digit value such as 0x3366FF
        // shifts everything by one channel: r=0, g=0x33, b=0x66, a=255.
        byte r = (byte)((hex >> 24) & 0xFF);
        byte g = (byte)((hex >> 16) & 0xFF);
        byte b = (byte)((hex >> 8) & 0xFF);
        byte a = (byte)((hex >> 0) & 0xFF);
        return new Color32(r, g, b, a);
    }
}
