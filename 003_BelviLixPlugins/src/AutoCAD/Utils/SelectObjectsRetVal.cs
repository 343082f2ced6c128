/*
 * Defines four outcome codes for selecting objects, numbered explicitly from OK = 0 to None = 3.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;

using mccomsrv = MagiComSrv;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    public enum SelectObjectsRetVal
    {
        OK = 0,
        Cancelled = 1,
        Error = 2,
        None = 3
    }

}
