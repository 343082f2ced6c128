// Stand-in for the AutoCAD host's smaller namespaces as this plug-in uses them:
// Autodesk.AutoCAD.Colors, Autodesk.AutoCAD.Runtime and Autodesk.Windows, plus
// Autodesk.AutoCAD.Windows, Autodesk.AutoCAD.Windows.Data and
// Autodesk.AutoCAD.BoundaryRepresentation, which the plug-in imports without using anything in
// them.
using System;
using System.Linq;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByAci
    }

    /// <summary>
    /// A color with its AutoCAD color index (ACI). The palette known here holds the standard
    /// colors 1 to 9 and the greys 250 to 255.
    /// </summary>
    public class Color
    {
        private static readonly short[] PaletteIndex = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 250, 251, 252, 253, 254, 255 };
        private static readonly byte[,] PaletteRgb =
        {
            { 255, 0, 0 }, { 255, 255, 0 }, { 0, 255, 0 }, { 0, 255, 255 }, { 0, 0, 255 }, { 255, 0, 255 },
            { 255, 255, 255 }, { 128, 128, 128 }, { 192, 192, 192 },
            { 51, 51, 51 }, { 91, 91, 91 }, { 132, 132, 132 }, { 173, 173, 173 }, { 214, 214, 214 }, { 255, 255, 255 }
        };

        private Color(short colorIndex, byte red, byte green, byte blue)
        {
            ColorIndex = colorIndex;
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// The color index; for a color made from RGB, the nearest index of the palette.
        /// </summary>
        public short ColorIndex { get; }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        /// <summary>
        /// Makes a color from RGB; its index is the palette entry nearest in RGB space, the lower
        /// index winning a tie.
        /// </summary>
        public static Color FromColor(System.Drawing.Color color)
        {
            int best = Enumerable.Range(0, PaletteIndex.Length)
                .OrderBy(i => Square(PaletteRgb[i, 0] - color.R) + Square(PaletteRgb[i, 1] - color.G) + Square(PaletteRgb[i, 2] - color.B))
                .First();
            return new Color(PaletteIndex[best], color.R, color.G, color.B);
        }

        /// <summary>
        /// Makes a color from a palette index; other indexes are refused.
        /// </summary>
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            int i = Array.IndexOf(PaletteIndex, colorIndex);
            if (i < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(colorIndex), "Color index " + colorIndex + " is not in the palette.");
            }

            return new Color(colorIndex, PaletteRgb[i, 0], PaletteRgb[i, 1], PaletteRgb[i, 2]);
        }

        private static int Square(int v)
        {
            return v * v;
        }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public class DynamicLinker
    {
        internal DynamicLinker()
        {
        }

        /// <summary>
        /// The locale id of the product language: 1033, English (United States).
        /// </summary>
        public int ProductLcid => 1033;
    }

    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    /// <summary>
    /// What AutoCAD calls when it loads and unloads a plug-in assembly.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    /// <summary>
    /// Names the plug-in assembly's IExtensionApplication.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    /// <summary>
    /// Names a class of the plug-in assembly that holds commands.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    /// <summary>
    /// Makes a method an AutoCAD command of the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }
}

namespace Autodesk.Windows
{
    public partial class RibbonButton
    {
        public string Name { get; set; }

        /// <summary>
        /// What the button's command gets; the plug-in sends its text to the command line.
        /// </summary>
        public object CommandParameter { get; set; }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>
    /// Holds the namespace's place; nothing in it is used.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Autodesk.AutoCAD.Windows.Data
{
    /// <summary>
    /// Holds the namespace's place; nothing in it is used.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Autodesk.AutoCAD.BoundaryRepresentation
{
    /// <summary>
    /// Holds the namespace's place; nothing in it is used.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
