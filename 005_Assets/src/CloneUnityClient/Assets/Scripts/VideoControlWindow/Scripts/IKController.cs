/*
 * Grounds a humanoid's feet and pelvis on environment colliders through Animator IK. FixedUpdate
 * casts a ray down over each foot bone and stores the hit height and a rotation aligned to the
 * surface. A miss stores Vector3.zero, which later steps read as "no target". OnAnimatorIK lowers
 * the pelvis by the lower foot's offset and sets the foot weights. It then aims the head along the
 * camera's forward direction and eases each foot toward its target height. Smoothed heights carry
 * over between frames in the lastY fields.
 */
using UnityEngine;
using WelmeTor.UnityApp;

public class IKController : MonoBehaviour
{

    private Animator _animator;

    /// <summary>
    /// The ray starts this far above the root, and its total length is this value plus
    /// raycastDownDistance. With 1.14 and 1.5, the ray reaches 1.5 below the root.
    /// </summary>
    [Range(0f, 2f)]
    [SerializeField]
    private float heightFromGroundRaycast = 1.14f;
    [Range(0f, 2f)]
    [SerializeField]
    private float raycastDownDistance = 1.5f;

    [SerializeField]
    private LayerMask environmentLayer;

    [Range(0f, 1f)]
    [SerializeField]
    private float pelvisUpAndDownSpeed = 0.28f;
    [Range(0f, 1f)]
    [SerializeField]
    private float feetToIkPositionSpeed = 0.5f;

    public float offSetY;

    /// <summary>
    /// Vector3.zero marks a foot whose last ray hit nothing.
    /// </summary>
    private Vector3 footPosL, footPosR;
    private Quaternion footRotL, footRotR;
    private float lastYPelvis = 0f;
    private float lastYFootL = 0f;
    private float lastYFootR = 0f;

    /// <summary>
    /// Used directly as the IK position weights, while the rotation weights come from the
    /// animator's "LeftFoot" and "RightFoot" float parameters.
    /// </summary>
    public float footWeightL = 0f;
    public float footWeightR = 0f;

    Transform leftFoot;
    Transform rightFoot;

    Vector3 leftRayPos;
    Vector3 rightRayPos;

    private void OnEnable()
    {
        ResetBodyPosition();
    }

    void Awake()
    {
        _animator = GetComponent<Animator>();

        leftFoot = _animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        rightFoot = _animator.GetBoneTransform(HumanBodyBones.RightFoot);

        footRotL = leftFoot.rotation;
        footRotR = rightFoot.rotation;

        // Found as a child of the parent named "Neck". If it is missing, _neck is null and the
        // look-at in OnAnimatorIK throws.
        _neck = transform.parent.Find("Neck");
    }

    void Update()
    {
    }

    private Transform _neck;

    /// <summary>
    /// The rays are refreshed once per physics step, not once per rendered frame, so OnAnimatorIK
    /// may reuse the same targets.
    /// </summary>
    void FixedUpdate()
    {
        // get ray pos form feetIk
        leftRayPos = GetRayCastPos(leftRayPos, HumanBodyBones.LeftFoot);
        rightRayPos = GetRayCastPos(rightRayPos, HumanBodyBones.RightFoot);

        // ray detection
        GetFootPos(leftRayPos, ref footPosL, ref footRotL);
        GetFootPos(rightRayPos, ref footPosR, ref footRotR);
    }

    void OnAnimatorIK()
    {
        MovePelvisHeight();

        _animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, footWeightL);
        _animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, _animator.GetFloat("LeftFoot"));
        _animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, footWeightR);
        _animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, _animator.GetFloat("RightFoot"));
        _animator.SetLookAtWeight(0.5f);
        // Looks at a point 2 units along the user's keyboard camera forward from the neck, at half
        // weight.
        _animator.SetLookAtPosition(_neck.position +
            GetComponentInParent<User>().KBCam.transform.forward * 2);

        MoveFeetToIkPoint(AvatarIKGoal.LeftFoot, footPosL, footRotL, ref lastYFootL);
        MoveFeetToIkPoint(AvatarIKGoal.RightFoot, footPosR, footRotR, ref lastYFootR);
    }

    void MovePelvisHeight()
    {
        // Skipped when either foot missed or nothing has been recorded yet. In that case only the
        // animator's current height is stored as the smoothing start.
        if (footPosL == Vector3.zero || footPosR == Vector3.zero || lastYPelvis == 0f)
        {
            lastYPelvis = _animator.bodyPosition.y;
            return;
        }

        // The lower foot decides. If the left hit is 0.1 above the root and the right is -0.2, the
        // pelvis drops 0.2. With a previous height of 1.0 and a target of 0.8, the lerp at 0.28
        // gives 0.944.
        float lOffsetPosition = footPosL.y - transform.position.y;
        float rOffsetPosition = footPosR.y - transform.position.y;
        float totalOffset = (lOffsetPosition < rOffsetPosition) ? lOffsetPosition : rOffsetPosition;

        Vector3 newPelvisPosition = _animator.bodyPosition + Vector3.up * totalOffset;
        newPelvisPosition.y = Mathf.Lerp(lastYPelvis, newPelvisPosition.y, pelvisUpAndDownSpeed);

        // try to prevent flying character
        if (Mathf.Abs(transform.parent.position.y - newPelvisPosition.y) > 2f)
            newPelvisPosition.y = transform.parent.position.y;

        // The last height is read back from the animator so the next frame smooths from what was
        // actually applied.
        _animator.bodyPosition = newPelvisPosition;

        lastYPelvis = _animator.bodyPosition.y;
    }

    /// <summary>
    /// Works in root-local space so the height change runs along the root's up axis. Only the y
    /// offset is smoothed. With speed 0.5, a previous value of 0 and a target of 0.3, successive
    /// frames give 0.15 and then 0.225.
    /// </summary>
    private void MoveFeetToIkPoint(AvatarIKGoal foot, Vector3 positionIkHolder, Quaternion rotationIkHolder, ref float lastFootPositionY)
    {
        Vector3 targetIkPosition = _animator.GetIKPosition(foot);

        // A miss leaves the animated foot position as it is and does not override its rotation.
        if (positionIkHolder != Vector3.zero)
        {
            targetIkPosition = transform.InverseTransformPoint(targetIkPosition);
            positionIkHolder = transform.InverseTransformPoint(positionIkHolder);

            float yVariable = Mathf.Lerp(lastFootPositionY, positionIkHolder.y, feetToIkPositionSpeed);
            targetIkPosition.y += yVariable;

            lastFootPositionY = yVariable;

            targetIkPosition = transform.TransformPoint(targetIkPosition);

            _animator.SetIKRotation(foot, rotationIkHolder);
        }

        _animator.SetIKPosition(foot, targetIkPosition);
    }

    private void GetFootPos(Vector3 rayCastPos, ref Vector3 feetIkPositions, ref Quaternion feetIkRotations)
    {
        RaycastHit hit;
        if (RaycastWrapper.Raycast(rayCastPos, Vector3.down, out hit,
            raycastDownDistance + heightFromGroundRaycast, environmentLayer))
        {

            feetIkPositions = rayCastPos;
            feetIkPositions.y = hit.point.y + offSetY;
            // A normal facing downward is flipped so the tilt always starts from up. Multiplying
            // by the root rotation keeps the character's heading.
            feetIkRotations = Quaternion.FromToRotation(Vector3.up, 

                Vector3.Dot(hit.normal, Vector3.up) < 0 ? hit.normal * -1 : hit.normal

                ) * transform.rotation;
        }
        else
            feetIkPositions = Vector3.zero;
    }

    Vector3 GetRayCastPos(Vector3 rayCastPos, HumanBodyBones foot)
    {
        // The incoming value is overwritten. The result keeps the foot's x and z at a fixed height
        // above the root.
        rayCastPos = _animator.GetBoneTransform(foot).position;
        rayCastPos.y = transform.position.y + heightFromGroundRaycast;
        return rayCastPos;
    }

    // make sure there weird flying effect does not ahppen after user is reset
    public void ResetBodyPosition()
    {
        // Applies the same lower-foot offset as MovePelvisHeight but without lerping, using
        // whatever foot targets were last stored.
        float lOffsetPosition = footPosL.y - transform.position.y;
        float rOffsetPosition = footPosR.y - transform.position.y;
        float totalOffset = (lOffsetPosition < rOffsetPosition) ? lOffsetPosition : rOffsetPosition;

        Vector3 newPelvisPosition = _animator.bodyPosition + Vector3.up * totalOffset;
        lastYPelvis = newPelvisPosition.y;

        _animator.bodyPosition = newPelvisPosition;

        // Runs the IK pass at once so the reset takes effect without waiting for the animator.
        // OnEnable follows Awake, so _animator and _neck are already assigned.
        OnAnimatorIK();
    }
}
