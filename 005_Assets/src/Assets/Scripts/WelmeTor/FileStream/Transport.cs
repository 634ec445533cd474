/*
 * Base for a connection that carries serialized resources as messages; subclasses do the actual
 * delivery through Send, Request and the server and connection methods. Each outgoing message is a
 * 32-bit command followed by a Serializer record, one pair per resource. Incoming bytes are split
 * back into the same pairs and raised as per-type events. Both directions use the shared
 * serializer field, so replacing it changes the format for sending and receiving alike.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WelmeTor.FileStream
{
    public abstract class Transport
    {
        public Serializer serializer = new Serializer();
        public abstract void StartServer();
        public abstract void CloseServer();
        public abstract void ConnectAndReceive();

        public event Action<Transport, Exception> onError;
        public event Action<Transport, Command, Mesh> onReceivedMesh;
        public event Action<Transport, Command, MeshInstance> onReceivedMeshInstance;
        public event Action<Transport, Command, Material> onReceivedMaterial;
        public event Action<Transport, Command, TextureData> onReceivedTextureData;

        /// <summary>
        /// A message may hold several command-and-resource records back to back. The loop reads
        /// them until the position reaches the end, so a message built by SendResources raises one
        /// event per resource, in order. Handlers run synchronously inside this call.
        /// </summary>
        public virtual void ProcessReceivedMessage(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (var reader = new BinaryReader(ms))
            {
                try
                {
                    while (ms.Position != ms.Length)
                    {
                        var cmd = (Command)reader.ReadInt32();

                        var resType = serializer.ReadResource(reader, out Resource resource);

                        switch (resType)
                        {
                            case Resource.ResourceType.Mesh:
                                onReceivedMesh?.Invoke(this, cmd, resource as Mesh);
                                break;
                            case Resource.ResourceType.MeshInstance:
                                onReceivedMeshInstance?.Invoke(this, cmd, resource as MeshInstance);
                                break;
                            case Resource.ResourceType.Material:
                                onReceivedMaterial?.Invoke(this, cmd, resource as Material);
                                break;
                            case Resource.ResourceType.TextureData:
                                onReceivedTextureData?.Invoke(this, cmd, resource as TextureData);
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A read error ends processing. Records already dispatched stay dispatched,
                    // the rest of the message is dropped, and the exception goes to onError
                    // instead of propagating.
                    onError?.Invoke(this, e);
                    return;
                }
            }
        }

        /// <summary>
        /// data is written raw, with no length prefix. It must already be a complete Serializer
        /// record, header and payload, for the receiving loop to parse it.
        /// </summary>
        public bool SendRawResource(Command command, byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write((int)command);
                    writer.Write(data);
                }
                // The writer is disposed before this point so its bytes are flushed, and
                // MemoryStream.ToArray still returns the contents after the stream is closed.
                return Send(ms.ToArray());
            }
        }

        public bool SendResource<T>(Command command, T resource) where T : Resource
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write((int)command);
                    serializer.Write(writer, resource);
                }
                return Send(ms.ToArray());
            }
        }

        /// <summary>
        /// Each resource gets its own command prefix, because the receiver expects a command before
        /// every record. An empty list sends an empty message.
        /// </summary>
        public bool SendResources<T>(Command command, List<T> resources) where T : Resource
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    foreach (var resource in resources)
                    {
                        writer.Write((int)command);
                        serializer.Write(writer, resource);
                    }
                }
                return Send(ms.ToArray());
            }
        }

        public bool SendMesh(Command command, Mesh mesh)                               => SendResource(command, mesh);
        public bool SendMeshInstance(Command command, MeshInstance meshInstance)       => SendResource(command, meshInstance);
        public bool SendMaterial(Command command, Material material)                   => SendResource(command, material);
        public bool SendTextureData(Command command, TextureData textureData)          => SendResource(command, textureData);
        public bool SendMeshes(Command command, List<Mesh> meshes)                     => SendResources<Mesh>(command, meshes);
        public bool SendMeshInstances(Command command, List<MeshInstance> meshInstances) => SendResources<MeshInstance>(command, meshInstances);
        public bool SendMaterials(Command command, List<Material> materials)           => SendResources<Material>(command, materials);
        public bool SendTextureData(Command command, List<TextureData> textureData)    => SendResources<TextureData>(command, textureData);

        protected bool RequestTextureData(Guid id, Action<bool, byte[]> callback)
        {
            return Request(id, Resource.ResourceType.TextureData, callback);
        }

        protected abstract bool Request(Guid id, Resource.ResourceType type, Action<bool, byte[]> callback);
        protected abstract bool Send(byte[] data);
    }
}
