using UnityEngine;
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

    public VRSharedValue(string iName, T iInitialValue)
    {
        m_BinaryFormatter = new BinaryFormatter();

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
