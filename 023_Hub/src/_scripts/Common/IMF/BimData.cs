/*
 * Base record for BIM objects keyed by database id and carrying a type tag, with a grid line
 * subtype that holds two endpoints.
 */
using System;
using System.Collections.Generic;

namespace WelmeTor.Common.IMF
{
    public class BIMData
    {
        public int         DatabaseId;
        public string      ExternalId;
        public string      Name; 
        public BimDataType Type;

        public static BimDataType TryGetType(Type type)
        {
            // Exact-type lookup: only GridLine is mapped, so any other type, subclasses of
            // GridLine included, gives BimDataType.None.
            return _TypeMap.TryGetValue(type, out var result) ? result : BimDataType.None;
        }

        private static Dictionary<Type, BimDataType> _TypeMap = new Dictionary<Type, BimDataType>
        {
            {typeof(GridLine), BimDataType.GridLine}
        };
    }

    public class GridLine : BIMData
    {
        public Vec3 End1;
        public Vec3 End2;
    }
}
