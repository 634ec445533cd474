/// <summary>
/// Named constant sets used across the app; most are numbered implicitly from zero in declaration
/// order, so reordering members changes their numeric values.
/// </summary>
public enum ImageFormat
{
    png,
    jpg
}

public enum ObjectKind
{
    house,
    wall
}

public enum ElevationEncoding
{
    RAW,
    mapboxRGB
}

public enum MapProvider3
{
    arcGIS,
    google,
    mapQuest,
    nokia,
    virtualEarth,
    openStreetMap,
    /// <summary>
    /// Set apart from the implicit 0–5 range, so a provider added after openStreetMap gets 6 and
    /// cannot collide with it; casting any int from 6 to 998 gives an unnamed value.
    /// </summary>
    custom = 999
}

public enum ZoomInputType
{
    doubleClick,
    wheel,
    gesture
}

/// <summary>
/// Stored as a byte, so at most 256 members can fit.
/// </summary>
public enum RenderEngine : byte
{
    WelmeTor,
    Enscape
}

public enum SourceApplication : byte
{
    Container,
    Simulation,
    Revit,
    Sketchup,
    CAD,
    VeldeVo
}

public enum OsmLayerType
{
    building,
    landuse_overlay,
    landuse,
    road,
    water,
    waterway,
    structure
}

public enum MeshGenerationOption
{
    removeOutsidePoints,
    noMakeAllMeshes,
    noMakeMeshesWithOutsidePoints
}

public enum MapLocale
{
    main,
    main2,
    french,
    taiwan,
    tormeNia
}

public enum ToolbarSection
{
    Main,
    Right,
    Massage
}

public enum LoadState2
{
    none,
    loading,
    loaded,
    error,
    disposed,
    /// <summary>
    /// Alias with the same number as loading (1), so a value set to scheduled compares equal to
    /// loading, and which of the two names ToString returns is not defined.
    /// </summary>
    scheduled = loading
}

public enum LogSeverity
{
    Normal,
    Waring,
    Error
}

public enum InteractionMode
{
    full,
    area,
    move,
    none
}

public enum StructureDetail
{
    None,
    OnlyColumns,
    ColumnsAndCrossbars,
    ColumnsAndCrossbarsAndCeilings,
    ColumnsAndCrossbarsAndCeilingsAndWalls
}

public enum ReleaseChannel
{
    all,
    alpha,
    beta,
    releaseCandidate,
    stable
}

public enum ObjectCategory : byte
{
    Object,
    Tree,
    Detail
}

public enum InsertPosition
{
    Before,
    After,
    First,
    Last
}

public enum DetailLevel
{
    simple,
    advanced
}

public enum ResourceKind
{
    texture,
    mesh,
    tileset,
    spriteset
}

public enum ElevationSource
{
    SRTM,
    BingMaps,
    SRTM30,
    Mapbox,
    ArcGIS
}

public enum ImportSourceKind
{
    terrain,
    mesh,
    gaiaStamp,
    rawFile
}

public enum ValueBound
{
    Zero,
    minValue
}

public enum CameraAnchor
{
    target,
    center
}

/// <summary>
/// Each member is a distinct power of two, so several can be OR-ed into one int mask and tested
/// with AND; for example motorway | primary is 1 + 4 = 5.
/// </summary>
public enum RoadClass
{
    motorway = 1,
    trunk = 2,
    primary = 4,
    secondary = 8,
    tertiary = 16,
    unclassified = 32,
    residential = 64,
    service = 128,
    motorway_link = 256,
    trunk_link = 512,
    primary_link = 1024,
    secondary_link = 2048,
    tertiary_link = 4096,
    living_street = 8192,
    pedestrian = 16384,
    track = 32768,
    bus_guideway = 65536,
    raceway = 131072,
    road = 262144,
    footway = 524288,
    cycleway = 1048576,
    bridleway = 2097152,
    steps = 4194304,
    path = 8388608
}

public enum TileProjection
{
    sphericalMercator,
    wgs84Mercator
}

public enum ElevationMode
{
    realWorld,
    heightmap
}

public enum TextureBudget
{
    regularTexture,
    hugeTexture,
    terrainLayers
}

public enum CameraMode
{
    Free,
    Drone,
    Focus
}

public enum ScreenResolution
{
    HD_1280x720,
    FHD_1920x1080,
    QHD_2560x1440,
    UHD_3840x2160
}

public enum TimeOfDay
{
    None,
    Night,
    Morning,
    Day,
    Afternoon
}

public enum MapChangeType
{
    changedPosition,
    changedZoom
}

public enum AttachmentPoint
{
    Wait,
    Root,
    Car,
    Hook
}

/// <summary>
/// The first five members repeat MapLocale's names at the same values 0–4, so casting between the
/// two enums keeps those names.
/// </summary>
public enum MapLocaleSetting
{
    main,
    main2,
    french,
    taiwan,
    tormeNia,
    primary,
    secondary,
    tertiary,
    custom,
    /// <summary>
    /// Alias of tormeNia (4); both names stand for the same value.
    /// </summary>
    kumiSystems = tormeNia
}

public enum TooltipTrigger
{
    onHover,
    onPress,
    always,
    none
}
