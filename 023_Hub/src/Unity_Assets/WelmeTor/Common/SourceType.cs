/*
 * Source application or file format of imported model data.
 */
namespace WelmeTor
{
    public enum SourceType
    {
        Generic = 0,
        Revit = 1,
        SketchUp = 2,
        ArchiCAD = 3,
        Navisworks = 4,
        Rhino = 5,
        Obj = 6,
        FBX = 7,
        Standard = 8
    }
}
