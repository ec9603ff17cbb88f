/// <summary>
/// Flagpole shapes, numbered so each shape family starts at a multiple of ten.
/// </summary>
public enum FlagpoleDesign
{
    DiamondA = 0, //default
    DiamondB = 1,   
    SquareA = 10,
    PentagramA = 20,
    TriangleA = 30,
}
