/*
 * Runs in the editor too, splitting this object's localToWorldMatrix into position, rotation and
 * scale for outTransform, with NeedFlip turning a mirrored matrix into a negative x scale.
 */
using UnityEngine;

/**
 * This class was just a piece of test
 */
[ExecuteInEditMode]
public class MatrixParityTest : MonoBehaviour
{
    public bool NeedFlip;
    public GameObject outTransform;

    // Update is called once per frame
    void Update()
    {
        NeedFlip = RenderTools.DoesMatrixNeedNormalFlip(transform.localToWorldMatrix);

        Matrix4x4 matrix = transform.localToWorldMatrix;
        // Translation is the fourth column.
        Vector3 position = new Vector3(matrix[0, 3], matrix[1, 3], matrix[2, 3]);
        // Forward is the z column and up the y column.
        Quaternion rotation = Quaternion.LookRotation(
            new Vector3(matrix[0, 2], matrix[1, 2], matrix[2, 2]),
            new Vector3(matrix[0, 1], matrix[1, 1], matrix[2, 1])
        );
        // Each scale is a column length, including the bottom row, which is zero for an affine
        // matrix.
        Vector3 lossyScale = new Vector3(
            new Vector4(matrix[0, 0], matrix[1, 0], matrix[2, 0], matrix[3, 0]).magnitude * (NeedFlip ? -1 : 1),
            new Vector4(matrix[0, 1], matrix[1, 1], matrix[2, 1], matrix[3, 1]).magnitude,
            new Vector4(matrix[0, 2], matrix[1, 2], matrix[2, 2], matrix[3, 2]).magnitude
        );

        if (outTransform != null)
        {
            outTransform.transform.localPosition = position;
            outTransform.transform.localRotation = rotation;
            outTransform.transform.localScale = lossyScale;
        }
    }
}
