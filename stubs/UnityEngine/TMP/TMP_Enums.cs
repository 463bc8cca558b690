// Stand-in for the Unity engine: TextMeshPro enums (values as in TMP).
using System;
namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
    public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514 }
    public enum TextOverflowModes { Ellipsis = 1 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }
}
