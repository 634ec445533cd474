// Stand-in for the Online Maps core's buildings manager (absent from the repository): the settings and events that
// the building scripts read when they make buildings from OSM ways.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class OnlineMapsBuildings : MonoBehaviour
{
    private static OnlineMapsBuildings _instance;
    public static OnlineMapsBuildings instance { get { return _instance; } }

    public OnlineMaps map;
    public OnlineMapsControlBaseDynamicMesh control;
    public OnlineMapsBuildingMaterial[] materials;
    public bool useColorTag = true;
    public bool useHeightTag = true;
    public bool generateColliders = true;
    public float levelHeight = 4;
    public float minHeight = 4;
    public OnlineMapsRange levelsRange = new OnlineMapsRange(1, 10);
    public Dictionary<string, OnlineMapsBuildingBase> buildings = new Dictionary<string, OnlineMapsBuildingBase>();

    public Action<OnlineMapsBuildingBase> OnBuildingCreated;
    public Func<List<Vector3>, Vector3> OnCalculateBuildingCenter;
    public Action<Way, List<GeoNode>> OnPrepareBuildingCreation;
    public Func<Way, float> OnGenerateBuildingHeight;

    protected virtual void Awake()
    {
        _instance = this;
        map = GetComponent<OnlineMaps>();
        control = GetComponent<OnlineMapsControlBaseDynamicMesh>();
    }
}
