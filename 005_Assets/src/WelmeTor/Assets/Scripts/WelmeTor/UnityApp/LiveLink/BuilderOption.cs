/*
 * Carries the settings a builder reads, including the parents for render and physics objects, plus
 * a Batch subtype that adds nothing to its base.
 */
using System;
using System.IO;
using UnityEngine;

namespace WelmeTor.UnityApp.LiveLink
{
    public class BuilderOption
    {
        public Material DefaultMaterial;
        public Material LineMaterial;
        public UnityEngine.GameObject RendererRoot;

        /// <summary>
        /// PhysicsBuilder parents every collider holder under this object's transform.
        /// </summary>
        public UnityEngine.GameObject PhysicsRoot;

        public bool UseProcedural;
        public bool LoadFromFile;
    }
    
    public class ProceduralBatch : WelmeTor.FileStream.Batch
    {
        public ProceduralBatch(WelmeTor.FileStream.BatchAction action, Guid[] ids) : base(action, ids)
        {
        }
    }
}
