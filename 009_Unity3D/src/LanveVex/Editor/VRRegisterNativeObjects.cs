/*
 * Declares a method attribute carrying a name, flags and an action, and a Unity component that
 * collects disposable objects and disposes them when it is destroyed. Every attribute constructor
 * chains to the three-argument one, which leaves omitted parts as an empty name, zero flags and
 * the Trigger action.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace LanveVex
{
  [AttributeUsage(AttributeTargets.Method)]
  public class VRCommandAttribute: System.Attribute
  {
    private string name;
    private uint flags;
    private VRCommandAction action;

    public string Name { get { return name; } }
    public uint Flags { get { return flags; } }
    public VRCommandAction Action { get { return action; } }

    public VRCommandAttribute():
      this("")
    {
    }

    public VRCommandAttribute(string iName):
      this(iName, 0)
    {
    }

    public VRCommandAttribute(string iName, uint iFlags):
      this(iName, iFlags, VRCommandAction.Trigger)
    {
    }

    public VRCommandAttribute(uint iFlags):
      this (iFlags, VRCommandAction.Trigger)
    {
    }

    public VRCommandAttribute(uint iFlags, VRCommandAction iAction):
      this("", iFlags, iAction)
    {
    }

    public VRCommandAttribute(VRCommandAction iAction):
      this(0, iAction)
    {
    }

    public VRCommandAttribute(string iName, uint iFlags, VRCommandAction iAction)
    {
      name = iName;
      flags = iFlags;
      action = iAction;
    }
  }

  public class VRRegisterNativeObjects : MonoBehaviour
  {
    private List<IDisposable> m_ObjectList = new List<IDisposable>();

    /// <summary>
    /// Null entries are accepted here and skipped later by OnDestroy.
    /// </summary>
    public void AddObject(IDisposable iDisposable)
    {
      m_ObjectList.Add(iDisposable);
    }

    /// <summary>
    /// Unity calls this on destruction; each non-null entry is disposed and its slot nulled, so a
    /// repeated pass disposes nothing twice.
    /// </summary>
    void OnDestroy()
    {      
      for (int i = 0; i < m_ObjectList.Count; i++)
      {
        if (m_ObjectList[i] != null)
        {
          m_ObjectList[i].Dispose();
          m_ObjectList[i] = null;
        }
      }
    }
  }
}
