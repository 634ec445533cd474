// Stand-in for the Online Maps core component (absent from the repository): the map holding its position, zoom and
// tiles, with the members the 005 scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class OnlineMaps : MonoBehaviour
{
}
