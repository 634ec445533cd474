// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): a room. Not Autodesk code; written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element
    {
        public Room(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Rooms); }
        public string Number { get; set; } = "";
    }
}
