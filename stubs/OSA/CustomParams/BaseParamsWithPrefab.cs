// Stand-in for OSA's BaseParamsWithPrefab: the list's content panel and its item prefab.
using System;
using UnityEngine;

namespace Com.TheFallenGames.OSA.CustomParams
{
    [Serializable]
    public class BaseParamsWithPrefab
    {
        public RectTransform Content;
        public RectTransform ItemPrefab;
    }
}
