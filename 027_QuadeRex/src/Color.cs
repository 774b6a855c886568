/*
 * Defines a fixed palette of RGB colours keyed by a colour group and an interaction state.
 * ColorPalette builds every Color once in its constructor, and GetColor looks one up by the pair.
 * Within each group, Default, Highlight, Selected and SelectedAndHighlight follow in that order,
 * and each holds channel values no higher than the one before it.
 */
namespace QuadeRex
{
    public enum ColorName
    {
        BaseColor,
        CdOrdColor,
        TechnicalDictionary,
    }

    public enum ColorState
    {
        Default,
        Highlight,
        Selected,
        SelectedAndHighlight,
    }

    public class ColorPalette
    {
        /// <summary>
        /// Holds one entry per (ColorName, ColorState) pair. Only the constructor fills it and only
        /// GetColor reads it.
        /// </summary>
        private System.Collections.Generic.List<Color> colorLst;

        public ColorPalette()
        {
            colorLst = new System.Collections.Generic.List<Color>();
            colorLst.Add(new Color(255, 245, 233, ColorName.BaseColor, ColorState.Default));
            colorLst.Add(new Color(225, 215, 203, ColorName.BaseColor, ColorState.Highlight));
            colorLst.Add(new Color(205, 195, 183, ColorName.BaseColor, ColorState.Selected));
            colorLst.Add(new Color(195, 185, 173, ColorName.BaseColor, ColorState.SelectedAndHighlight));
            colorLst.Add(new Color(0, 171, 248, ColorName.CdOrdColor, ColorState.Default));
            colorLst.Add(new Color(0, 141, 218, ColorName.CdOrdColor, ColorState.Highlight));
            colorLst.Add(new Color(0, 121, 198, ColorName.CdOrdColor, ColorState.Selected));
            colorLst.Add(new Color(0, 111, 188, ColorName.CdOrdColor, ColorState.SelectedAndHighlight));
            colorLst.Add(new Color(99, 209, 62, ColorName.TechnicalDictionary, ColorState.Default));
            colorLst.Add(new Color(69, 179, 32, ColorName.TechnicalDictionary, ColorState.Highlight));
            colorLst.Add(new Color(49, 149, 12, ColorName.TechnicalDictionary, ColorState.Selected));
            colorLst.Add(new Color(39, 139, 2, ColorName.TechnicalDictionary, ColorState.SelectedAndHighlight));
            // Ties the list to the enums: 3 names times 4 states requires 12 entries, so adding an
            // enum member without adding its colours makes construction throw.
            if(colorLst.Count != System.Enum.GetNames(typeof(ColorName)).Length * System.Enum.GetNames(typeof(ColorState)).Length)
                throw new System.ArgumentException("enum ColorNames and ColorStates in ColorPalette does not match the defined number of colors");
        }

        /// <summary>
        /// Scans the list in order and returns the first entry whose group and state both match.
        /// For example, (CdOrdColor, Selected) yields 0, 121, 198. A pair with no entry throws
        /// ArgumentException instead of returning null.
        /// </summary>
        public Color GetColor(ColorName colorName, ColorState colorState)
        {
            foreach (Color item in colorLst)
            {
                if (item._colorName == colorName && item._colorState == colorState)
                {
                    return item;
                }
            }

            throw new System.ArgumentException("No matching color found, indication a fatal error in ColorPalette");
        }
    }

    public class Color
    {
        /// <summary>
        /// Stores the channels as given, without range checks; the palette passes only values from
        /// 0 to 255.
        /// </summary>
        public Color(int red, int green, int blue, ColorName colorName, ColorState colorState)
        {
            _colorName = colorName;
            _colorState = colorState;
            Red = red;
            Green = green;
            Blue = blue;
        }

        internal ColorName _colorName { get; private set; }

        internal ColorState _colorState { get; private set; }

        public int Red { get; private set; }

        public int Green { get; private set; }

        public int Blue { get; private set; }
    }
}
