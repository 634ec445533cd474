/*
 * Keeps a value of T in step across a cluster through a named vrCommand. On a non-client node the
 * setter serializes the value with BinaryFormatter and issues the command; on clients it does
 * nothing. m_Value is written only by the command handler, which deserializes the received bytes
 * through _Binder. The getter therefore returns what the handler last stored.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using MiddleVR;
using LanveVex;

[AddComponentMenu("")] // Not available in the menu

public class VRSharedValue<T>
{
    private T                   m_Value;
    private vrCommand            m_Command;
    private BinaryFormatter      m_BinaryFormatter;

    /// <summary>
    /// Resolves each serialized type name and throws SerializationException for unknown or
    /// disallowed types, which the handler's catch turns into a log entry.
    /// </summary>
    private sealed class _Binder : SerializationBinder
    {
        public override System.Type BindToType(string iAssemblyName, string iTypeName)
        {
            System.Type lType = System.Type.GetType(iTypeName + ", " + iAssemblyName);
            if (lType == null || !_IsAllowed(lType))
            {
                throw new SerializationException("Type not allowed: " + iTypeName);
            }
            return lType;
        }

        private static bool _IsAllowed(System.Type iType)
        {
            if (iType == typeof(T) || iType.IsPrimitive || iType.IsEnum || iType == typeof(string) || iType == typeof(decimal))
            {
                return true;
            }
            if (iType.IsArray)
            {
                return _IsAllowed(iType.GetElementType());
            }
            // T's own types (its elements, its generic arguments, the types declared beside them), not the core library's
            System.Type lOwn = typeof(T).IsArray ? typeof(T).GetElementType() : typeof(T);
            // Example: for T = MyData[], lOwn is MyData, so any type from MyData's assembly passes
            // unless that assembly is the core library, where only exact matches pass.
            foreach (System.Type lArg in new System.Collections.Generic.List<System.Type>(lOwn.GetGenericArguments()) { lOwn })
            {
                if (iType == lArg || (iType.Assembly == lArg.Assembly && iType.Assembly != typeof(object).Assembly))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public VRSharedValue(string iName, T iInitialValue)
    {
        m_BinaryFormatter = new BinaryFormatter();
        m_BinaryFormatter.Binder = new _Binder();

        // The binder is set before the command is created, so every buffer the handler
        // deserializes goes through it.
        m_Command = new vrCommand(iName, _CommandHandler);
        m_Value   = iInitialValue;
    }

    public T value
    {
        get
        {
            return m_Value; 
        }

        set
        {
            if (!QuaviTra.VRClusterMgr.IsClient())
            {
               using (MemoryStream lMemoryStream = new MemoryStream())
               {
                  try
                  {
                     m_BinaryFormatter.Serialize(lMemoryStream, value);
                     m_Command.Do(new vrValue(lMemoryStream.ToArray()));
                  }
                  catch
                  {
                     // Any exception from serializing or from Do lands here, and m_Value is left
                     // unchanged.
                     MVRTools.Log("[X] VRSharedValue '" + m_Command.GetName() + "': Couldn't serialize C# object.");
                  }
               }
            }
        }
    }

    private vrValue _CommandHandler(vrValue iValue)
    {
        using (MemoryStream lMemoryStream = new MemoryStream(iValue.GetBuffer()))
        {
            try
            {
                // If deserializing fails, the previous value is kept and the failure is logged.
                m_Value = (T)m_BinaryFormatter.Deserialize(lMemoryStream);
            }
            catch
            {
                MVRTools.Log("[X] VRSharedValue '" + m_Command.GetName() + "': Couldn't deserialize C# object.");
            }
        }

        return null;
    }
 }
