/*
 * Two serialisable surrogates that give Unity a plain managed array for Fusion network
 * collections: one for PlatformProcessor.Platform elements and one for NetworkedRitualItem
 * elements. The existing comment explains why they cannot share the Fusion layout directly. Each
 * exposes its array through the DataProperty override the base surrogate type reads and writes.
 * Each constructor starts from an empty array, so Data is not null after construction.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Scripting;
using UnityEngine.Scripting.APIUpdating;
using Fusion;
using Fusion.CodeGen;
using Fusion.Internal;
using Fusion.Addons.KCC;
using Bralezo.Scripts.Gameplay.Rituals;

namespace Fusion.CodeGen {
  // Unity arrays and custom Fusion arrays have a different memory layout and cannot be directly cast to another type.
#region Unity Surrogates

  [System.Serializable]
  [WeaverGeneratedAttribute]
  internal class PlatformArraySurrogate : Fusion.Internal.UnityArraySurrogate<Fusion.Addons.KCC.PlatformProcessor.Platform, Fusion.Internal.ElementReaderWriterUnmanaged<Fusion.Addons.KCC.PlatformProcessor.Platform, Fusion.Internal.MetaConstant16>> {
    /// <summary>
    /// The serialised storage behind DataProperty.
    /// </summary>
    [WeaverGeneratedAttribute]
    public Fusion.Addons.KCC.PlatformProcessor.Platform[] Data;

    /// <summary>
    /// Get and set pass the same array reference through, so the base class and Unity serialisation
    /// work on one array.
    /// </summary>
    [WeaverGeneratedAttribute]
    public override Fusion.Addons.KCC.PlatformProcessor.Platform[] DataProperty
    {
      [WeaverGeneratedAttribute]
      get
      {
        return Data;
      }
      [WeaverGeneratedAttribute]
      set
      {
        Data = value;
      }
    }

    [WeaverGeneratedAttribute]
    public PlatformArraySurrogate()
    {
      // Starts empty rather than null, so reads made before any data is assigned see zero
      // elements.
      Data = System.Array.Empty<Fusion.Addons.KCC.PlatformProcessor.Platform>();
    }
  }

  [System.Serializable]
  [WeaverGeneratedAttribute]
  internal class NetworkedRitualItemLinkedListSurrogate : Fusion.Internal.UnityLinkedListSurrogate<Bralezo.Scripts.Gameplay.Rituals.NetworkedRitualItem, Fusion.Internal.ElementReaderWriterUnmanaged<Bralezo.Scripts.Gameplay.Rituals.NetworkedRitualItem, Fusion.Internal.MetaConstant2>> {
    /// <summary>
    /// The serialised storage for the linked list's elements.
    /// </summary>
    [WeaverGeneratedAttribute]
    public Bralezo.Scripts.Gameplay.Rituals.NetworkedRitualItem[] Data;

    [WeaverGeneratedAttribute]
    public override Bralezo.Scripts.Gameplay.Rituals.NetworkedRitualItem[] DataProperty
    {
      [WeaverGeneratedAttribute]
      get
      {
        return Data;
      }
      [WeaverGeneratedAttribute]
      set
      {
        Data = value;
      }
    }

    [WeaverGeneratedAttribute]
    public NetworkedRitualItemLinkedListSurrogate()
    {
      // Starts empty rather than null, as in PlatformArraySurrogate.
      Data = System.Array.Empty<Bralezo.Scripts.Gameplay.Rituals.NetworkedRitualItem>();
    }
  }

#endregion
}
