/*
 * Declares cdecl native entry points for an SU modelling API that covers models, entities, faces,
 * meshes, materials, textures, image data, layers, scenes, cameras and strings, plus a few managed
 * helpers built on them. Most lookups come in pairs: a GetNum call reports a count, and a matching
 * Get call fills a caller-owned buffer of a given length. Text returned by native calls is turned
 * into .NET strings by ConvertFromCharPointerToManagedString. GenerateProperty turns a mesh's
 * per-material face groups into a property record and advances an id counter owned by the caller.
 * Five Safe-prefixed wrappers turn exceptions from the texture image calls into a result code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

/// <summary>
/// Has only static members and no fields, so nothing here carries state between calls. The id
/// counter used by GenerateProperty lives with the caller and is passed in by pointer.
/// </summary>
internal unsafe class Module1
{
	/// <summary>
	/// Every import below has the same attributes: cdecl calling convention, SetLastError so the
	/// runtime records the native last-error value after each call, and
	/// SuppressUnmanagedCodeSecurity so the per-call security stack walk is skipped. Here len is a
	/// capacity and faces is a raw buffer; only the pointer crosses the boundary, so the buffer
	/// must really hold len elements.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUEntitiesGetFaces(SUEntitiesRef entities, ulong len, SUFaceRef* faces, ulong* count);

	/// <summary>
	/// Count half of the face pair; its value is what a caller can use to size the buffer and len
	/// for SUEntitiesGetFaces.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUEntitiesGetNumFaces(SUEntitiesRef entities, ulong* count);

	/// <summary>
	/// Reads the material of a whole drawing element. Faces also have separate front and back
	/// materials, read by SUFaceGetFrontMaterial and SUFaceGetBackMaterial.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUDrawingElementGetMaterial(SUDrawingElementRef element, SUMaterialRef* material);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUComponentDefinitionGetEntities(SUComponentDefinitionRef definition, SUEntitiesRef* entities);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUComponentInstanceGetTransform(SUComponentInstanceRef instance, SUTransformation* transform);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUComponentDefinitionGetName(SUComponentDefinitionRef definition, SUStringRef* name);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUComponentDefinitionGetGuid(SUComponentDefinitionRef definition, SUStringRef* guid);

	/// <summary>
	/// With SUComponentDefinitionGetEntities, this lets a caller go from an instance to its
	/// definition and then to that definition's own entities.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUComponentInstanceGetDefinition(SUComponentInstanceRef instance, SUComponentDefinitionRef* definition);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SULayerGetName(SULayerRef layer, SUStringRef* name);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUDrawingElementGetLayer(SUDrawingElementRef element, SULayerRef* layer);

	/// <summary>
	/// Returns the converted handle itself instead of an SUResult, so there is no result code to
	/// check. SUGroupToComponentInstance and SUFaceToDrawingElement work the same way.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern SUDrawingElementRef SUComponentInstanceToDrawingElement(SUComponentInstanceRef instance);

	/// <summary>
	/// By its signature, this turns a group handle into an instance handle, so the instance calls
	/// above (definition, transform, drawing element) can then be applied to groups.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern SUComponentInstanceRef SUGroupToComponentInstance(SUGroupRef group);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUEntitiesGetGroups(SUEntitiesRef entities, ulong len, SUGroupRef* groups, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUEntitiesGetInstances(SUEntitiesRef entities, ulong len, SUComponentInstanceRef* instances, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUEntitiesGetNumGroups(SUEntitiesRef entities, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUEntitiesGetNumInstances(SUEntitiesRef entities, ulong* count);

	/// <summary>
	/// Takes a pointer to the handle rather than the handle itself, as do the other Release calls
	/// here.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUTextureWriterRelease(SUTextureWriterRef* writer);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMeshHelperRelease(SUMeshHelperRef* helper);

	/// <summary>
	/// Writes the UVQ texture coordinate for one 3D point on the back side; the front-side call
	/// below has the same shape.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUUVHelperGetBackUVQ(SUUVHelperRef helper, SUPoint3D* point, SUUVQ* uvq);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUUVHelperGetFrontUVQ(SUUVHelperRef helper, SUPoint3D* point, SUUVQ* uvq);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUFaceGetBackMaterial(SUFaceRef face, SUMaterialRef* material);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUFaceGetFrontMaterial(SUFaceRef face, SUMaterialRef* material);

	/// <summary>
	/// Indices are ulong values written into a buffer of len elements. SUMeshHelperGetNumTriangles
	/// is the matching count call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMeshHelperGetVertexIndices(SUMeshHelperRef helper, ulong len, ulong* indices, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMeshHelperGetNumTriangles(SUMeshHelperRef helper, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMeshHelperGetVertices(SUMeshHelperRef helper, ulong len, SUPoint3D* vertices, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMeshHelperGetNumVertices(SUMeshHelperRef helper, ulong* count);

	/// <summary>
	/// Creates the mesh helper through an out pointer for one face; SUMeshHelperRelease takes a
	/// pointer to the same handle.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMeshHelperCreate(SUMeshHelperRef* helper, SUFaceRef face);

	/// <summary>
	/// Both flags are marshalled as one-byte booleans (U1). Without that, .NET passes bool as a
	/// four-byte Win32 BOOL, which would not match a one-byte C bool.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUFaceGetUVHelper(SUFaceRef face, [MarshalAs(UnmanagedType.U1)] bool front, [MarshalAs(UnmanagedType.U1)] bool back, SUTextureWriterRef writer, SUUVHelperRef* helper);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUTextureWriterCreate(SUTextureWriterRef* writer);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern SUDrawingElementRef SUFaceToDrawingElement(SUFaceRef face);

	/// <summary>
	/// A C# bool is one byte, so the native side writes a single byte through this pointer.
	/// CheckHidden is the managed caller of this import.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUDrawingElementGetHidden(SUDrawingElementRef element, bool* hidden);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUStringRelease(SUStringRef* str);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMaterialGetName(SUMaterialRef material, SUStringRef* name);

	/// <summary>
	/// Creates an empty string handle. The Get*Name and GUID calls take a pointer to an SUStringRef
	/// as their output.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUStringCreate(SUStringRef* str);

	/// <summary>
	/// Writes UTF-8 bytes into a caller-owned sbyte buffer of len elements.
	/// ConvertFromCharPointerToManagedString reads up to the first zero byte, so a buffer passed to
	/// it must end in a zero byte inside its bounds.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUStringGetUTF8(SUStringRef str, ulong len, sbyte* output, ulong* count);

	/// <summary>
	/// Reports the UTF-8 length of a string handle, which a caller can use to size the buffer for
	/// SUStringGetUTF8.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUStringGetUTF8Length(SUStringRef str, ulong* length);

	/// <summary>
	/// Takes the handle by value and returns only a result code, so trimming changes the native
	/// string the handle refers to, not the handle.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern SUResult SUStringTrimRight(SUStringRef str);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern SUResult SUStringTrimLeft(SUStringRef str);

	/// <summary>
	/// SUTerminate and SUInitialize return void, so no failure can be seen through them.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SUTerminate();

	/// <summary>
	/// Layers of a single scene. SUModelGetLayers lists the model's layers with the same
	/// count-then-fill shape.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUSceneGetLayers(SUSceneRef scene, ulong len, SULayerRef* layers, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUSceneGetNumLayers(SUSceneRef scene, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUCameraGetDirection(SUCameraRef camera, SUVector3D* direction);

	/// <summary>
	/// Writes three outputs in one call: eye point, target point and up vector.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUCameraGetOrientation(SUCameraRef camera, SUPoint3D* eye, SUPoint3D* target, SUVector3D* up);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUSceneGetCamera(SUSceneRef scene, SUCameraRef* camera);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUSceneGetName(SUSceneRef scene, SUStringRef* name);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelGetScenes(SUModelRef model, ulong len, SUSceneRef* scenes, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelGetNumScenes(SUModelRef model, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelGetEntities(SUModelRef model, SUEntitiesRef* entities);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMaterialGetType(SUMaterialRef material, SUMaterialType* type);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMaterialGetOpacity(SUMaterialRef material, double* alpha);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMaterialGetColor(SUMaterialRef material, SUColor* color);

	/// <summary>
	/// One call returns pixel size and both texture scale factors through four separate pointers.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUTextureGetDimensions(SUTextureRef texture, ulong* width, ulong* height, double* sScale, double* tScale);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUTextureGetFileName(SUTextureRef texture, SUStringRef* fileName);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUMaterialGetTexture(SUMaterialRef material, SUTextureRef* texture);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelGetMaterials(SUModelRef model, ulong len, SUMaterialRef* materials, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelGetNumMaterials(SUModelRef model, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SULayerGetVisibility(SULayerRef layer, bool* visible);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelGetLayers(SUModelRef model, ulong len, SULayerRef* layers, ulong* count);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelGetNumLayers(SUModelRef model, ulong* count);

	/// <summary>
	/// The three version parts come back as separate ints.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelGetVersion(SUModelRef model, int* major, int* minor, int* build);

	/// <summary>
	/// filePath is a raw byte pointer, so the caller must pass a zero-terminated byte string that
	/// stays fixed in memory for the whole call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUModelCreateFromFile(SUModelRef* model, sbyte* filePath);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SUInitialize();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUTextureGetUseAlphaChannel(SUTextureRef texture, bool* alphaChannelUsed);

	/// <summary>
	/// Creates an image handle that SUImageRepGetDataSize, SUImageRepGetRowPadding,
	/// SUImageRepGetPixelDimensions and SUImageRepGetData can then read.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUImageRepCreate(SUImageRepRef* image);

	/// <summary>
	/// pixelData must point to at least dataSize bytes. SUImageRepGetDataSize reports that size.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUImageRepGetData(SUImageRepRef image, ulong dataSize, byte* pixelData);

	/// <summary>
	/// Reports the total byte size together with bits per pixel.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUImageRepGetDataSize(SUImageRepRef image, ulong* dataSize, ulong* bitsPerPixel);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUImageRepGetRowPadding(SUImageRepRef image, ulong* rowPadding);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUImageRepGetPixelDimensions(SUImageRepRef image, ulong* width, ulong* height);

	/// <summary>
	/// Fills an image handle for a texture. SafeSUTextureGetImageRep wraps this call.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUTextureGetImageRep(SUTextureRef texture, SUImageRepRef* image);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe extern SUResult SUTextureWriteToFile(SUTextureRef texture, sbyte* filePath);

	/// <summary>
	/// Takes a zero-terminated byte string from native code and returns it read as UTF-8. For
	/// example, bytes C3 A9 first become two ANSI characters; re-encoding gives C3 A9 back, and
	/// UTF-8 decoding turns them into one é.
	/// </summary>
	internal static unsafe string ConvertFromCharPointerToManagedString(sbyte* data)
   {
		// The sbyte* string constructor reads up to the first zero byte and decodes with the
		// system ANSI code page, so multi-byte UTF-8 sequences come out as several wrong
		// characters here.
		string unicodeString = new string(data);

		// Re-encodes with the same default code page to get back the original bytes.
		byte[] encodedBytes = System.Text.Encoding.Default.GetBytes(unicodeString);

		// Decodes those bytes as UTF-8, which is how the native string calls deliver text.
		return System.Text.Encoding.UTF8.GetString(encodedBytes);
   }

   /// <summary>
   /// Writes the element's hidden flag through the hidden pointer and maps the native result to an
   /// int status. The caller should read *hidden only when the status is 0.
   /// </summary>
   internal static unsafe int CheckHidden(SUDrawingElementRef drawing_element, bool* hidden)
   {
		if (SUDrawingElementGetHidden(drawing_element, hidden) == SUResult.SU_ERROR_NONE)
		{
			return 0;
		}
		// Any result other than SU_ERROR_NONE, whatever its kind, becomes this single status
		// value.
		return 102;

   }
   /// <summary>
   /// Fills property from the mesh and adds it to welmetor, using *vrcguid as the id and then
   /// incrementing it. Each call therefore uses one id, and successive calls get increasing ids. It
   /// returns 0 on every path that completes.
   /// </summary>
   internal static unsafe int GenerateProperty(int* vrcguid, WelmeTor.Format.WelmeTor welmetor, WelmeTor.Format.Resources.Geometry.Mesh mesh, ref WelmeTor.Format.Resources.Property property, string name, string guid)

   {
	   // Replaced with a new instance for each material group and filled through GetMaterial by
	   // reference.
	   WelmeTor.Format.Resources.Material material = null;

	   // Id and FamilyId both take the current counter value, so with *vrcguid at 7 both become 7
	   // and the counter is 8 afterwards.
	   property.Id = *vrcguid;
	   property.ResourceId = guid;
	   property.Category = "Unknown";
	   property.FamilyId = *vrcguid;
	   property.LevelId = 0;
	   property.Name = name;
	   property.SourceType = "Sketchup";
		// Numbers the material groups in the order FacesByMaterial yields them, starting at 1.
		int count = 0;
		foreach (var faces in mesh.FacesByMaterial)
	   {
			count = count + 1;
			material = new WelmeTor.Format.Resources.Material();
			// The first group's parameters go under "Appearance", and later ones under "Appearance
			// 2", "Appearance 3" and so on. With three groups, the names are Appearance,
			// Appearance 2 and Appearance 3.
			string appearance = string.Format("Appearance {0}", count);
		   if (count == 1)
		   {
			   appearance = "Appearance";
		   }
		   // Looks up the material by the group's key; GetMaterial can fill in or replace the
		   // instance passed by reference.
		   welmetor.GetMaterial(ref material, faces.Key);
		   // The name is added for every group, including key 0.
		   property.AddParameter(appearance, "Material Name", material.Name);
		   // For key 0 only the name is recorded; all other keys also get type, optional texture,
		   // color and opacity.
		   if (faces.Key != 0)
		   {
			   // Data["Type"], Data["Color"] and Data["Opacity"] are indexed without a ContainsKey
			   // check, unlike Texture, so those keys must exist for every nonzero material.
			   property.AddParameter(appearance, "Material Type", material.Data["Type"].AsStringValue);
			   if (material.Data.ContainsKey("Texture"))
			   {
				   property.AddParameter(appearance, "Material Texture", material.Data["Texture"].AsStringValue);
			   }
			   // Joins the four color channels with comma and space. Red 1, green 0.5, blue 0 and
			   // alpha 1 become "1, 0.5, 0, 1", with each number formatted by the current culture.
			   string temp = string.Format("{0}, {1}, {2}, {3}", material.Data["Color"].AsObject["red"].AsFloatValue, material.Data["Color"].AsObject["green"].AsFloatValue, material.Data["Color"].AsObject["blue"].AsFloatValue, material.Data["Color"].AsObject["alpha"].AsFloatValue);
			   property.AddParameter(appearance, "Material Color (RGBA) ", temp);
			   property.AddParameter(appearance, "Material Opacity", material.Data["Opacity"].AsFloatValue.ToString());
		   }
	   }

	   // The property is added to welmetor before the counter is advanced, so the stored record
	   // keeps the id it was built with.
	   welmetor.AddProperty(property);
		*vrcguid = *vrcguid + 1;
	   return 0;
   }

	/// <summary>
	/// HandleProcessCorruptedStateExceptions lets this catch also trap corrupted-state exceptions
	/// such as access violations raised inside the native call. The failure then becomes
	/// SU_ERROR_UNKNOWN_EXCEPTION instead of leaving the method, while a normal native return code
	/// passes through unchanged.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	internal static unsafe SUResult SafeSUTextureGetImageRep(SUTextureRef texture, SUImageRepRef* texture_img)
	{
		try
		{
			return SUTextureGetImageRep(texture, texture_img);
		}
		catch
		{
			return SUResult.SU_ERROR_UNKNOWN_EXCEPTION;
		}
	}

	/// <summary>
	/// Same pattern as SafeSUTextureGetImageRep: width and height are valid only when the returned
	/// code is SU_ERROR_NONE.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	internal static unsafe SUResult SafeSUImageRepGetPixelDimensions(SUImageRepRef texture_img, ulong* width, ulong* height)
	{
		try
		{
			return SUImageRepGetPixelDimensions(texture_img, width, height);
		}
		catch
		{
			return SUResult.SU_ERROR_UNKNOWN_EXCEPTION;
		}
	}

	/// <summary>
	/// Same pattern; the row padding output is meaningful only if the returned code is
	/// SU_ERROR_NONE.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	internal static unsafe SUResult SafeSUImageRepGetRowPadding(SUImageRepRef texture_img, ulong* row_padding)
	{
		try
		{
			return SUImageRepGetRowPadding(texture_img, row_padding);
		}
		catch
		{
			return SUResult.SU_ERROR_UNKNOWN_EXCEPTION;
		}
	}

	/// <summary>
	/// Same pattern; a successful result gives the byte size needed for the buffer passed to
	/// SafeSUImageRepGetData.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	internal static unsafe SUResult SafeSUImageRepGetDataSize(SUImageRepRef texture_img, ulong* data_size, ulong* bits_per_pixel)
	{
		try
		{
			return SUImageRepGetDataSize(texture_img, data_size, bits_per_pixel);
		}
		catch
		{
			return SUResult.SU_ERROR_UNKNOWN_EXCEPTION;
		}
	}

	/// <summary>
	/// Same pattern. pixel_data must hold at least data_size bytes, because a fault from writing
	/// past the buffer is only turned into SU_ERROR_UNKNOWN_EXCEPTION and not prevented.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	internal static unsafe SUResult SafeSUImageRepGetData(SUImageRepRef texture_img, ulong data_size, byte* pixel_data)
	{
		try
		{
			return SUImageRepGetData(texture_img, data_size, pixel_data);
		}
		catch
		{
			return SUResult.SU_ERROR_UNKNOWN_EXCEPTION;
		}
	}
}
