/*
 * Keeps thread-safe, Guid-keyed stores of meshes, mesh instances, materials and texture data,
 * which a Transport fills from received Add, Update and Delete commands. The constructor
 * subscribes the four receive handlers and then starts a background thread that runs the
 * transport's ConnectAndReceive. Each handler applies the command to its own dictionary. Only when
 * that succeeds does it enqueue the command and id on ProcessQueue, so a consumer sees changes in
 * the order they were applied; failures are only logged. Readers use the TryGet methods, or
 * TryGetAsObject when the kind of an id is unknown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using WelmeTor.FileStream;
using WelmeTor.Format;
using Mesh = WelmeTor.FileStream.Mesh;
using Material = WelmeTor.FileStream.Material;

namespace WelmeTor.UnityApp
{
    public class BIMHolder
    {
        public Transport TransportLayer;
        /// <summary>
        /// Concurrent dictionaries let the handlers and readers work on different threads without
        /// extra locking.
        /// </summary>
        public ConcurrentDictionary<Guid, Mesh> MeshDB;
        public ConcurrentDictionary<Guid, MeshInstance> MeshInstanceDB;
        public ConcurrentDictionary<Guid, Material> MaterialDB;
        public ConcurrentDictionary<Guid, TextureData> TextureDB;

        /// <summary>
        /// Log of successful commands as (command, id) pairs; after a Delete the id is already gone
        /// from its dictionary, so a consumer cannot look the object up.
        /// </summary>
        public ConcurrentQueue<KeyValuePair<Command, Guid>> ProcessQueue;

        Thread _transportThread;

        public BIMHolder(Transport transport)
        {
            TransportLayer = transport;
            MeshDB = new ConcurrentDictionary<Guid, Mesh>();
            MeshInstanceDB = new ConcurrentDictionary<Guid, MeshInstance>();
            MaterialDB = new ConcurrentDictionary<Guid, Material>();
            TextureDB = new ConcurrentDictionary<Guid, TextureData>();
            ProcessQueue = new ConcurrentQueue<KeyValuePair<Command, Guid>>();
            Debug.Log("[VRC BIM Holder] Starting thread");
            TransportLayer.onReceivedMesh += ReceiveMeshHandler;
            TransportLayer.onReceivedMeshInstance += ReceiveMeshInstanceHandler;
            TransportLayer.onReceivedMaterial += ReceiveMaterialHandler;
            TransportLayer.onReceivedTextureData += ReceiveTextureHandler;

            // Handlers are attached before this thread starts, so the receive loop begins with
            // every handler in place.
            _transportThread = new Thread(StartReceiving);
            _transportThread.Start();
        }

        /// <summary>
        /// Aborts the receive thread, detaches the mesh, mesh-instance and material handlers and
        /// closes the transport's server when the holder is collected.
        /// </summary>
        ~BIMHolder()
        {
            if (_transportThread != null)
            {
                _transportThread.Abort();
            }
            TransportLayer.onReceivedMesh -= ReceiveMeshHandler;
            TransportLayer.onReceivedMeshInstance -= ReceiveMeshInstanceHandler;
            TransportLayer.onReceivedMaterial -= ReceiveMaterialHandler;
            TransportLayer.CloseServer();
        }

        /// <summary>
        /// Thread body; it ends when ConnectAndReceive returns.
        /// </summary>
        private void StartReceiving()
        {
            TransportLayer.ConnectAndReceive();
        }

        /// <summary>
        /// Checks the mesh, mesh-instance, material and texture stores in that order and returns
        /// the first match, so an id held in more than one store resolves to the earlier kind; obj
        /// is null when none holds it.
        /// </summary>
        public bool TryGetAsObject(Guid id, out object obj)
        {
            if (TryGetMesh(id, out Mesh m))
            {
                obj = m;
                return true;
            }
            if (TryGetMeshInstance(id, out MeshInstance mi))
            {
                obj = mi;
                return true;
            }
            if (TryGetMaterial(id, out Material mat))
            {
                obj = mat;
                return true;
            }
            if (TryGetTexture(id, out TextureData texData))
            {
                obj = texData;
                return true;
            }
            obj = null;
            return false;
        }

        /// <summary>
        /// Like the other TryGet methods, a thin TryGetValue wrapper that returns false with a
        /// default out value when the id is absent.
        /// </summary>
        public bool TryGetMesh(Guid meshId, out Mesh mesh)
        {
            return MeshDB.TryGetValue(meshId, out mesh);
        }

        public bool TryGetMeshInstance(Guid meshInstanceId, out MeshInstance meshInstance)
        {
            return MeshInstanceDB.TryGetValue(meshInstanceId, out meshInstance);
        }

        public bool TryGetMaterial(Guid materialId, out Material material)
        {
            return MaterialDB.TryGetValue(materialId, out material);
        }

        public bool TryGetTexture(Guid textureDataId, out TextureData data)
        {
            return TextureDB.TryGetValue(textureDataId, out data);
        }

        /// <summary>
        /// Add fails on a duplicate id and Delete on a missing one; each failure is logged and
        /// nothing is queued, and other commands are ignored. The three handlers below follow the
        /// same rules.
        /// </summary>
        private void ReceiveTextureHandler(Transport transport, Command command, TextureData incomingTexture)
        {
            switch (command)
            {
                case Command.Add:
                    // TryAdd returns false when the id is already present, leaving the stored
                    // texture unchanged.
                    if (TextureDB.TryAdd(incomingTexture.id, incomingTexture))
                    {
                        ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingTexture.id));
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed add texture " + incomingTexture.id.ToString());
                    }
                    break;

                case Command.Update:
                    // Update is a compare-and-swap: TryUpdate replaces the value only if it still
                    // equals the one just read. If two updates race on one id, the loser's
                    // TryUpdate sees a different current value and logs a failure instead of
                    // retrying.
                    if (TextureDB.TryGetValue(incomingTexture.id, out TextureData curTexture))
                    {
                        if (TextureDB.TryUpdate(incomingTexture.id, incomingTexture, curTexture))
                        {
                            ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingTexture.id));
                        }
                        else
                        {
                            Debug.Log("[VRC BIMHolder] Failed update texture " + incomingTexture.id.ToString());
                        }
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed update texture " + incomingTexture.id.ToString());
                    }
                    break;

                case Command.Delete:
                    // Only the incoming id matters here; the removed value is discarded.
                    if (TextureDB.TryRemove(incomingTexture.id, out TextureData dumText))
                    {
                        ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingTexture.id));
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed remove texture " + incomingTexture.id.ToString());
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Same rules as the texture handler, applied to MaterialDB: duplicate adds, missing or
        /// stale updates and missing deletes are logged and not queued.
        /// </summary>
        private void ReceiveMaterialHandler(Transport transport, Command command, Material incomingMat)
        { 
            switch (command)
            {
                case Command.Add:
                    if (MaterialDB.TryAdd(incomingMat.id, incomingMat))
                    {
                        ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMat.id));
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed add material " + incomingMat.id.ToString());
                    }
                    break;

                case Command.Update:
                    if (MaterialDB.TryGetValue(incomingMat.id, out Material curMat))
                    {
                        if (MaterialDB.TryUpdate(incomingMat.id, incomingMat, curMat))
                        {
                            ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMat.id));
                        }
                        else
                        {
                            Debug.Log("[VRC BIMHolder] Failed update material " + incomingMat.id.ToString());
                        }
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed update material " + incomingMat.id.ToString());
                    }
                    break;

                case Command.Delete:
                    if (MaterialDB.TryRemove(incomingMat.id, out Material dumMat))
                    {
                        ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMat.id));
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed remove material " + incomingMat.id.ToString());
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Public, so it can be called directly as well as through the transport event. Each
        /// enqueue follows the dictionary change, so a consumer that dequeues an Add finds the mesh
        /// present unless a later Delete removed it.
        /// </summary>
        public void ReceiveMeshHandler(Transport transport, Command command, Mesh incomingMesh)
        {
            switch (command)
            {
                case Command.Add:
                    if (MeshDB.TryAdd(incomingMesh.id, incomingMesh))
                    {
                        ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMesh.id));
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed add mesh " + incomingMesh.id.ToString());
                    }
                    break;

                case Command.Update:
                    // An Update for an unknown id is logged, not turned into an Add.
                    if (MeshDB.TryGetValue(incomingMesh.id, out Mesh curMesh))
                    {
                        if (MeshDB.TryUpdate(incomingMesh.id, incomingMesh, curMesh))
                        {
                            ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMesh.id));
                        }
                        else
                        {
                            Debug.Log("[VRC BIMHolder] Failed update mesh " + incomingMesh.id.ToString());
                        }
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed update mesh " + incomingMesh.id.ToString());
                    }
                    break;

                case Command.Delete:
                    if (MeshDB.TryRemove(incomingMesh.id, out Mesh dumMesh))
                    {
                        ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMesh.id));
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed remove mesh" + incomingMesh.id.ToString());
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Same command rules as the other handlers, applied to MeshInstanceDB.
        /// </summary>
        public void ReceiveMeshInstanceHandler(Transport transport, Command command, MeshInstance incomingMeshInstance)
        {
            switch (command)
            {
                case Command.Add:
                    if (MeshInstanceDB.TryAdd(incomingMeshInstance.id, incomingMeshInstance))
                    {
                        ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMeshInstance.id));
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed add mesh instance " + incomingMeshInstance.id.ToString());
                    }
                    break;

                case Command.Update:
                    if (MeshInstanceDB.TryGetValue(incomingMeshInstance.id, out MeshInstance curMeshInstance))
                    {
                        if (MeshInstanceDB.TryUpdate(incomingMeshInstance.id, incomingMeshInstance, curMeshInstance))
                        {
                            ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMeshInstance.id));
                        }
                        else
                        {
                            Debug.Log("[VRC BIMHolder] Failed update mesh instance " + incomingMeshInstance.id.ToString());
                        }
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed update mesh instance " + incomingMeshInstance.id.ToString());
                    }
                    break;

                case Command.Delete:
                    // Only MeshInstanceDB changes here; the mesh, material and texture stores are
                    // not touched.
                    if (MeshInstanceDB.TryRemove(incomingMeshInstance.id, out MeshInstance dumMeshInstance))
                    {
                        ProcessQueue.Enqueue(new KeyValuePair<Command, Guid>(command, incomingMeshInstance.id));
                    }
                    else
                    {
                        Debug.Log("[VRC BIMHolder] Failed remove mesh instance " + incomingMeshInstance.id.ToString());
                    }

                    break;

                default:
                    break;
            }
        }
    }
}
