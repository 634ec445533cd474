/*
 * Serializes arrays and List<T> values as one child link per element and rebuilds them later.
 * Serialize first turns a List<T> into a plain array, records its length, and asks ModLinker for a
 * handler for each non-null element. Deserialize creates an array of the recorded length, fills
 * the slots whose handler yields a non-null value, and converts the result back to List<T> when
 * the target type is one. Null elements stay as null link entries, so positions survive the round
 * trip. Members exposes only the non-null element links for tree walks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace UMod.Shared.Linker
{
    [Serializable]
    internal sealed class LinkArray : LinkMember
    {
        [SerializeField]
        private int             arrayLength     = -1;
        [SerializeField]
        private LinkMember[]    elementLinks    = new LinkMember[0];

        public override IEnumerable<LinkMember> Members 
        { 
            get 
            { 
                foreach(LinkMember member in elementLinks) 
                    if(member != null) yield return member; 
            } 
        }

        public override void Serialize(Type type, object instance)
        {
            //Type
            Type elementType = GetArrayElementOrGenericType(type);
            // For List<T> input this cast yields null, so the list conversion below must run
            // before Length is read.
            Array array = instance as Array;

            if (IsGenericList(type))
            {
                array = GenericListToArray(instance, elementType);
            }

            //Serialize
            arrayLength =     array.Length;
            // Sized to match the array, so slot i of elementLinks always maps to element i. A null
            // element leaves a null link in its slot.
            elementLinks =    new LinkMember[arrayLength];

            for (int i = 0; i < array.Length; i++)
            {
                object element = array.GetValue(i);
                if (element == null)
                    continue;

                // Each element gets its own handler, chosen by the element type and created with
                // false, whereas LinkBehaviour.Serialize passes true for the root instance.
                elementLinks[i] = ModLinker.CreateLinkHandler(behaviour, elementType, false);
                elementLinks[i].Serialize(elementType, element);
            }
        }

        public override object Deserialize(Type type)
        {
            //Type
            Type elementType = GetArrayElementOrGenericType(type);
            // Relies on Serialize having set arrayLength and elementLinks. Example: arrayLength 3
            // with links [a, null, c] gives a 3-slot array whose middle slot keeps the element
            // type's default value.
            Array array = Array.CreateInstance(elementType, arrayLength);

            for (int i = 0; i < arrayLength; i++)
            {
                if (elementLinks[i] == null) continue;

                object element = elementLinks[i].Deserialize(elementType);
                if (element == null) continue;
                array.SetValue(element, i);
            }

            object result = array;
            if(IsGenericList(type))
            {
                // This conversion returns null after logging a warning if it fails, so the whole
                // member then deserializes to null.
                result = ArrayToGenericList(array, elementType);
            }

            return result;
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", GetType().Name, arrayLength);
        }

        public static Array GenericListToArray(object genericList, Type elementType)
        {
            IList list = genericList as IList;
            // Input that is not an IList yields null instead of an array.
            if (list == null) return null;

            Array array = Array.CreateInstance(elementType, list.Count);
            int i = 0;
            foreach(var obj in list)
            {
                array.SetValue(obj, i);
                i++;
            }

            return array;
        }

        public static object ArrayToGenericList(Array array, Type elementType)
        {
            try
            {
                Type genericList = typeof(List<>);
                genericList = genericList.MakeGenericType(new Type[] { elementType });
                IList list = (IList)Activator.CreateInstance(genericList);
                foreach (var item in array)
                {
                    list.Add(item);
                }
                return list;
            } 
            catch (Exception e) 
            {
                // Any reflection or add failure is logged and turned into a null result rather
                // than rethrown.
                Log.Warning(typeof(LinkArray), "Exception converting system array to generic list {T}, Data loss may occur. (", e, ")");
                return null;
            }
        }

		/// <summary>
		/// Retreives the element type for arrays and the element type for generic lists.
		/// </summary>
		public static Type GetArrayElementOrGenericType(Type type)
        {
            Type elementType = null;
            if (IsGenericList(type))
            {
                // For List<T>, the single generic argument is the element type. For T[],
                // GetElementType gives T, and for any other type it gives null.
                elementType = type.GetGenericArguments()[0];
            }
            else
            {
                elementType = type.GetElementType();
            }

            return elementType;
        }

        public static bool IsGenericList(Type type)
        {
            if(type.IsGenericType)
            {
                // Only a closed List<T> itself matches. Other generic collections, and classes
                // derived from List<T>, are treated as non-lists.
                if (type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
