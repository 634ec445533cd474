using UnityEngine;

/// <summary>
/// Base class for elevation managers that work with a single elevation tile.
/// </summary>
/// <typeparam name="T">A class derived from OnlineMapsSinglePartElevationManager.</typeparam>
public abstract class OnlineMapsSinglePartElevationManager<T> : OnlineMapsElevationManager<T> where T : OnlineMapsSinglePartElevationManager<T>
{
    /// <summary>
    /// Duration of fading between tiles.
    /// </summary>
    public float tweenDuration = 0.5f;

    /// <summary>
    /// If true will change the values of elevation with an animation.
    /// </summary>
    public bool tweenUpdateValues;

    /// <summary>
    /// Left edge of the requested area.
    /// </summary>
    protected float pendingOriginX;

    /// <summary>
    /// Top edge of the requested area.
    /// </summary>
    protected float pendingOriginY;

    /// <summary>
    /// Right edge of the requested area.
    /// </summary>
    protected float pendingMaxX;

    /// <summary>
    /// Bottom edge of the requested area.
    /// </summary>
    protected float pendingMaxY;

    /// <summary>
    /// Width of the requested area.
    /// </summary>
    protected float pendingWidth;

    /// <summary>
    /// Height of the requested area.
    /// </summary>
    protected float pendingHeight;

    /// <summary>
    /// All heights in this instance.
    /// </summary>
    protected short[,] elevationData;

    /// <summary>
    /// Left edge of the loaded data.
    /// </summary>
    protected float dataOriginX;

    /// <summary>
    /// Top edge of the loaded data.
    /// </summary>
    protected float dataOriginY;

    /// <summary>
    /// Width of the loaded data.
    /// </summary>
    protected float dataWidth;

    /// <summary>
    /// Height of the loaded data.
    /// </summary>
    protected float dataHeight;

    /// <summary>
    /// Number of columns in the loaded data.
    /// </summary>
    protected int columnCount;

    /// <summary>
    /// Number of rows in the loaded data.
    /// </summary>
    protected int rowCount;

    /// <summary>
    /// A value indicating whether elevation data is being loaded.
    /// </summary>
    protected bool isLoading;

    /// <summary>
    /// A value indicating whether the elevation values are being animated.
    /// </summary>
    protected bool isTweening;

    /// <summary>
    /// Progress of the animation (0-1).
    /// </summary>
    protected float tweenProgress;

    /// <summary>
    /// Left edge of the previous data.
    /// </summary>
    protected float previousOriginX;

    /// <summary>
    /// Top edge of the previous data.
    /// </summary>
    protected float previousOriginY;

    /// <summary>
    /// Width of the previous data.
    /// </summary>
    protected float previousWidth;

    /// <summary>
    /// Height of the previous data.
    /// </summary>
    protected float previousHeight;

    /// <summary>
    /// The second elevation data for tweening.
    /// </summary>
    protected short[,] previousElevationData;

    /// <summary>
    /// A value indicating whether this instance contains elevation data.
    /// </summary>
    public bool hasData => elevationData != null;

    /// <summary>
    /// Gets the scaled value of elevation for the specified point.
    /// </summary>
    /// <param name="relativeX">Position along the X axis.</param>
    /// <param name="relativeZ">Position along the Z axis.</param>
    /// <param name="yScale">Scale of the elevation.</param>
    /// <param name="topLeftX">X coordinate of the top-left corner.</param>
    /// <param name="topLeftY">Y coordinate of the top-left corner.</param>
    /// <param name="bottomRightX">X coordinate of the bottom-right corner.</param>
    /// <param name="bottomRightY">Y coordinate of the bottom-right corner.</param>
    /// <returns>The value of elevation.</returns>
    public override float GetElevationValue(double relativeX, double relativeZ, float yScale, double topLeftX, double topLeftY, double bottomRightX, double bottomRightY)
    {
        // Without data the result is 0, with no offset or scale applied.
        if (elevationData == null) return 0;
        float value = GetUnscaledElevationValue(relativeX, relativeZ, topLeftX, topLeftY, bottomRightX, bottomRightY);

        // Subtracting the minimum puts the lowest loaded point at zero height.
        if (bottomMode == ValueBound.minValue) value -= minValue;
        return value * yScale * scale;
    }

    /// <summary>
    /// Gets the unscaled value of elevation for the specified point.
    /// </summary>
    /// <param name="relativeX">Position along the X axis.</param>
    /// <param name="relativeZ">Position along the Z axis.</param>
    /// <param name="topLeftX">X coordinate of the top-left corner.</param>
    /// <param name="topLeftY">Y coordinate of the top-left corner.</param>
    /// <param name="bottomRightX">X coordinate of the bottom-right corner.</param>
    /// <param name="bottomRightY">Y coordinate of the bottom-right corner.</param>
    /// <returns>The value of elevation or 0 if elevation data is not loaded.</returns>
    public override float GetUnscaledElevationValue(double relativeX, double relativeZ, double topLeftX, double topLeftY, double bottomRightX, double bottomRightY)
    {
        if (elevationData == null) return 0;
        if (columnCount == 0 || rowCount == 0) return 0;

        // Dividing by the negated scene width turns negative X positions into the 0..1 fraction.
        // Positive values clamp to 0.
        relativeX /= -sizeInScene.x;
        relativeZ /= sizeInScene.y;

        int maxIndex = columnCount - 1;
        int maxY = rowCount - 1;

        if (relativeX < 0) relativeX = 0;
        else if (relativeX > 1) relativeX = 1;
        if (relativeZ < 0) relativeZ = 0;
        else if (relativeZ > 1) relativeZ = 1;

        double xd = (bottomRightX - topLeftX) * relativeX + topLeftX;
        double yd = (bottomRightY - topLeftY) * relativeZ + topLeftY;
        // Converts a map coordinate to a fractional column index. Example: origin 10, width 4,
        // maxIndex 100, xd 11 gives 25.
        float x = (float)((xd - dataOriginX) / dataWidth * maxIndex);
        float y = (float)((yd - dataOriginY) / dataHeight * maxY);
        if (x < 0) x = 0;
        else if (x > maxIndex) x = maxIndex;
        if (y < 0) y = 0;
        else if (y > maxY) y = maxY;

        int xInt = (int)x;
        int xIntInc = xInt + 1;
        int yInt = (int)y;
        int yIntInc = yInt + 1;

        // On the last column or row the neighbour clamps to the same index. Because x or y was
        // clamped to that index, the fraction is then 0 and the edge value is used.
        if (xIntInc > maxIndex) xIntInc = maxIndex;
        if (yIntInc > maxY) yIntInc = maxY;

        // Rows are stored bottom-up, so maxY - y flips the row index. This line interpolates along
        // X on row yInt, the next on row yIntInc, and the third blends the two by the Y fraction.
        // Example: x = 2.25 weights column 2 by 0.75 and column 3 by 0.25.
        float topY = (elevationData[xIntInc, maxY - yInt] - elevationData[xInt, maxY - yInt]) * (x - xInt) + elevationData[xInt, maxY - yInt];
        float value = (elevationData[xIntInc, maxY - yIntInc] - elevationData[xInt, maxY - yIntInc]) * (x - xInt) + elevationData[xInt, maxY - yIntInc];
        value = (value - topY) * (y - yInt) + topY;

        if (!isTweening || previousElevationData == null) return value;

        float value2 = GetAdditionalElevationValue(relativeX, relativeZ, topLeftX, topLeftY, bottomRightX, bottomRightY);
        // The negated comparison also rejects NaN, because any comparison with NaN is false. The
        // new value is then used without blending.
        if (!(value2 > float.MinValue)) return value;
        
        // tweenProgress 0 gives the previous data and 1 gives the new data.
        return Mathf.Lerp(value2, value, tweenProgress);
    }

    private float GetAdditionalElevationValue(double relativeX, double relativeZ, double topLeftX, double topLeftY, double bottomRightX, double bottomRightY)
    {
        int maxIndex = previousElevationData.GetLength(0) - 1;
        int maxY = previousElevationData.GetLength(1) - 1;
        double xd = (bottomRightX - topLeftX) * relativeX + topLeftX;
        double yd = (bottomRightY - topLeftY) * relativeZ + topLeftY;
        // Same mapping as for the current data, but using the previous area, so the old grid lines
        // up with the same map point.
        float x = (float)((xd - previousOriginX) / previousWidth * maxIndex);
        float y = (float)((yd - previousOriginY) / previousHeight * maxY);
        if (x < 0) x = 0;
        else if (x > maxIndex) x = maxIndex;
        if (y < 0) y = 0;
        else if (y > maxY) y = maxY;

        int xInt = (int)x;
        int xIntInc = xInt + 1;
        int yInt = (int)y;
        int yIntInc = yInt + 1;

        if (xIntInc > maxIndex) xIntInc = maxIndex;
        if (yIntInc > maxY) yIntInc = maxY;

        float topY = (previousElevationData[xIntInc, maxY - yInt] - previousElevationData[xInt, maxY - yInt]) * (x - xInt) + previousElevationData[xInt, maxY - yInt];
        float value = (previousElevationData[xIntInc, maxY - yIntInc] - previousElevationData[xInt, maxY - yIntInc]) * (x - xInt) + previousElevationData[xInt, maxY - yIntInc];
        return (value - topY) * (y - yInt) + topY;
    }

    /// <summary>
    /// Copy old elevation data.
    /// </summary>
    protected void SavePreviousData()
    {
        // With tweening off, the previous data is left untouched and no tween starts.
        if (!tweenUpdateValues) return;
        previousOriginX = dataOriginX;
        previousOriginY = dataOriginY;
        previousWidth = dataWidth;
        previousHeight = dataHeight;

        tweenProgress = 0;

        if (elevationData != null)
        {
            // The buffer is reused when the dimensions match and reallocated only when they
            // change.
            if (previousElevationData == null || previousElevationData.GetLength(0) != elevationData.GetLength(0) ||
                previousElevationData.GetLength(1) != elevationData.GetLength(1))
                previousElevationData = new short[elevationData.GetLength(0), elevationData.GetLength(1)];

            for (int i = 0; i < previousElevationData.GetLength(0); i++)
                for (int j = 0; j < previousElevationData.GetLength(1); j++)
                    previousElevationData[i, j] = elevationData[i, j];

            // Tweening starts only when old data existed, so the first load appears without
            // animation.
            isTweening = true;
        }
    }

    /// <summary>
    /// Sets the new elevation data.
    /// </summary>
    /// <param name="data">Elevation data.</param>
    public override void SetElevationData(short[,] data)
    {
        // Must run before the fields below are overwritten, because it copies the current data and
        // area.
        SavePreviousData();

        elevationData = data;
        dataOriginX = pendingOriginX;
        dataOriginY = pendingOriginY;
        dataWidth = pendingWidth;
        dataHeight = pendingHeight;
        // data must not be null, since GetLength is called on it.
        columnCount = data.GetLength(0);
        rowCount = data.GetLength(1);
        UpdateMinMax();

        isLoading = false;
        OnElevationUpdated?.Invoke();
        MapControl.Redraw();
    }

    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    protected override void Update()
    {
        if (isTweening)
        {
            // With tweenDuration 0 and a nonzero deltaTime, the float division gives infinity, so
            // the tween ends in one frame.
            tweenProgress += Time.deltaTime / tweenDuration;
            if (tweenProgress >= 1f)
            {
                tweenProgress = 1;
                isTweening = false;
                // Fires again on completion so listeners see the final values.
                OnElevationUpdated?.Invoke();
            }

            MapControl.Redraw();
        }

        // New data is requested only when the pending zoom is in range and the tile position has
        // changed.
        if (!zoomRange.IsWithinBounds(MapControl.buffer.PendingView.GetZoom())) return;
        if (lastTilePosition == tilePosition) return;
        RequestNewElevationData();
    }

    /// <summary>
    /// Calculates the height range of the loaded data.
    /// </summary>
    protected void UpdateMinMax()
    {
        // Starts at the opposite extremes of short so the first value replaces both. With no data
        // they stay inverted, with min above max.
        minValue = 32767;
        maxValue = -32768;

        if (!hasData) return;

        int xMax = elevationData.GetLength(0);
        int yMax = elevationData.GetLength(1);

        for (int x = 0; x < xMax; x++)
        {
            for (int y = 0; y < yMax; y++)
            {
                short vl = elevationData[x, y];
                if (vl < minValue) minValue = vl;
                if (vl > maxValue) maxValue = vl;
            }
        }
    }
}
