/*
 * Drives the local user's third-person avatar from keyboard input, and binds the owner's name to
 * every avatar's tag. On enable, the local avatar is dropped onto the floor below the desktop
 * camera. Its bone and probe transforms are cached, a hidden target object is placed at the body,
 * and both position smoothers are reset before the camera switches into third-person orbit. Each
 * Update, input moves the target object, with wall checks from five probe transforms and a floor
 * snap, and SmoothUpdate then eases the visible body toward it. ResetPosition handles teleports
 * using the same target, smoothers and reset flag.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// handle the UI of IK avatar
    /// </summary>
    public class ThirdPersonAvatarController : MonoBehaviour
    {
    	public Transform orbitTarget;
    	
        Vector2 _angles = Vector2.zero;

        private float x = 0.0f;
        private float y = 0.0f;

        private float RotationSpeed = 2f;
        private float MinMovingSpeed = 2f;

        private float RotationalSmoothing = 0.05f;
        public float Radius;

        Vector3 initialMeshPos = Vector3.zero;

        // smoothers - independent one-axis location smoother this time, but
        // because they are smoothing a location it actually feels right on the
        // avatars
        private RenderTools.ValueSmoother _positionSmootherY = new RenderTools.ValueSmoother(time: 0.5f);
        /// <summary>
        /// Smooths the full position, but SmoothUpdate uses only its X/Z directly and passes its Y
        /// through _positionSmootherY, so both smoothers must be reset together whenever the body
        /// jumps.
        /// </summary>
        private RenderTools.PositionSmoother _positionSmoother = new RenderTools.PositionSmoother();

        /// <summary>
        /// Eases the mesh's yaw toward the angle chosen in CharacterWASDRot.
        /// </summary>
        private RenderTools.RotationSmoother _rotationSmoother = new RenderTools.RotationSmoother();

        public GameObject _body;
        public GameObject _tag;
        public GameObject _chatIndicator;
    	
        public TMPro.TextMeshPro _text;
    	
        /// <summary>
        /// _mesh is the model that turns to face the movement direction; the five transforms below
        /// are ray origins for the wall checks, cached once in OnEnable and indexed 0 to 4 in the
        /// order CollideWithWall builds its list.
        /// </summary>
        private Transform _mesh;
        private Transform _chest;
        private Transform _cornerL;
        private Transform _cornerR;
        private Transform _left;
        private Transform _right;
    	
        /// <summary>
        /// Set once from the owning User; the placement, movement and camera handling all skip when
        /// it is false.
        /// </summary>
        bool _isMine;

        /// <summary>
        /// Guards the one-time setup so that re-enabling does not subscribe to the name again.
        /// </summary>
        bool _onceEnabled;

        /// <summary>
        /// Ramped up in UpdateThirdPerson while a movement key is held and zeroed otherwise.
        /// </summary>
        float _currentSpeed;
        
        Vector3 _bodyFacing;

        float _currentOrbitalCamDistance = 0;

        /// <summary>
        /// While true, UpdateThirdPerson pins the target to _resetTargetPosition and SmoothUpdate
        /// uses the slower 0.2 smoothing.
        /// </summary>
        bool _resettingPos;
        Vector3 _resetTargetPosition;

        /// <summary>
        /// The unsmoothed position that input moves; the visible _body only follows it through
        /// SmoothUpdate.
        /// </summary>
        private GameObject _targetTransform;

        public MouseInputData _inputData;

        public Texture2D avatarTexture;
    	
        void Start()
        {
            // Unity calls Start after the first OnEnable, so for the local avatar _body is already
            // the found ThirdPersonModel here.
            if(!string.IsNullOrEmpty(GlobalData.Settings.companyLogo))
            {
                EtchLogo();
            }
            
        }
        void OnEnable()
        {
            // One-time setup: ownership, tag hiding and the name binding carry over across
            // disable/enable.
            if (!_onceEnabled)
            {
                //Subscribing to owner name string change.
                User _owner = GetComponentInParent<User>();
                _isMine = _owner.IsMine();
                if (_isMine)
                {
                    // The local user does not see their own name tag.
                    _tag.SetActive(false);
                }

                // Repeated names are filtered out, and AddTo ends the subscription with this
                // component.
                _owner.RxUserName
                    .DistinctUntilChanged()
                    .Subscribe(a => { 
    		            _text.text = a; })
                    .AddTo(this);

                _onceEnabled = true;
            }

            // Runs on every enable of the local avatar, so each enable drops the body again under
            // the current camera.
            if (_isMine)
            {
	            // position at camera-floor intersection
	            Transform camTrans = DesktopCameraController.Instance.Cam.transform;

	            
	            _body = transform.Find("ThirdPersonModel").gameObject;
	            RaycastHit hit;
	            Ray floorRay = new Ray(camTrans.position, Vector3.up * -1);

	            float userHeight = ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight");
	            
	            // Height of the body's pivot above the floor; for example, a height of 1.8 gives
	            // 1.7.
	            float downwardAdjustment = userHeight - 0.1f;
	            var layerMask = LayerMask.GetMask("Inspection", "ModelViewRoom", "WalkableUGC");
	            if (RaycastWrapper.Raycast(floorRay, out hit, layerMask))
	            {
		            // A surface within 30 degrees of flat counts as floor (Vector2.up converts to
		            // (0,1,0)).
		            if (Vector3.Angle(hit.normal, Vector2.up) < 30)
		            {
			            print("standing point");
			            //Raycast UP, if hit set position, else get normal
			            Vector3 dropPoint = hit.point;

			            // Looks for a ceiling within userHeight above the floor point.
			            if (RaycastWrapper.Raycast(new Ray(dropPoint + Vector3.up * 0.01f, Vector3.up), out hit, userHeight, layerMask))
			            {
				            // With a ceiling in the way, the body is lifted only 1 unit, because
				            // subtracting the downward ray direction adds up.
				            _body.transform.position = dropPoint - floorRay.direction * 1;
			            }
			            else
			            {
				            // Open space: stand at the full offset above the floor.
				            _body.transform.position = dropPoint + Vector3.up * (downwardAdjustment);
			            }
		            }
		            else
		            {
			            print("standing not standing point");
			            // Steep surface: start 1 unit above the hit and cast down again to find
			            // the real floor.
			            Vector3 dropPoint = hit.point - floorRay.direction * 1;

			            if (RaycastWrapper.Raycast(dropPoint, Vector3.down, out hit, 1000, layerMask))
			            {
				            // A floor closer than the standing offset means the body must rise;
				            // for example, an offset of 1.7 and a distance of 1.0 give a rise of
				            // 0.7.
				            if (hit.distance < downwardAdjustment)
				            {
					            //Rising
					            float adjustment = downwardAdjustment - hit.distance;
					            
					            // The rise is dropped if something in these two layers is directly
					            // above within that distance.
					            if (RaycastWrapper.Raycast(new Ray(dropPoint, Vector3.up), out hit, adjustment,
						                LayerMask.GetMask("Inspection", "ModelViewRoom")))
					            {
						            _body.transform.position = dropPoint;
					            }
					            else
					            {
						            _body.transform.position = dropPoint + Vector3.up * (adjustment);
					            }
				            }
				            else
				            {
					            // The floor is at or beyond the offset, so the point 1 unit above
					            // the steep hit is kept.
					            _body.transform.position = dropPoint;
				            }
			            }
			            else
			            {
				            _body.transform.position = dropPoint;
			            }
		            }
	            }
	            else
	            {
					//No hit
		            _body.transform.position = camTrans.position; 
	            }

	            // The bone and probe lookups run once, with a null _chest marking that they have
	            // not run yet.
	            if (_chest == null)
	            {
		            _mesh = _body.transform.Find("Model");
		            _chest = _mesh.transform.Find("chest");
		            _cornerL = _mesh.transform.Find("cornerL");
		            _cornerR = _mesh.transform.Find("cornerR");
		            _left = _mesh.transform.Find("left");
		            _right = _mesh.transform.Find("right");
		            // Remembered so that each later enable can put the hips back at this local
		            // offset.
		            initialMeshPos = _mesh.transform.Find("mixamorig:Hips").localPosition;
	            }

	            if (_targetTransform == null)
	            {
		            // Created once and reused across enables.
		            _targetTransform = new GameObject();
	            }
	            
	            _targetTransform.transform.position = _body.transform.position;
	            // The body takes only the camera's yaw, so it stays upright.
	            _body.transform.rotation = Quaternion.Euler(0, camTrans.eulerAngles.y, 0);
	            _body.transform.Find("Model").Find("mixamorig:Hips").localPosition = initialMeshPos;

	            _bodyFacing = camTrans.eulerAngles;
	            
	            // need to reset these so the ValueSmoother doesn't smooth us from objects/users we
	            // were near before
	            _positionSmootherY.reset(_targetTransform.transform.position.y);
	            _positionSmoother.reset(_targetTransform.transform.position);

	            // Hands the orbit target to the camera; OnDisable undoes this.
	            DesktopCameraController.Instance.InitiateThirdPerson(orbitTarget);
            }
        }

        void OnDisable()
        {
            if (_isMine)
            {
                DesktopCameraController.Instance.DisableThirdPerson();
            }
        }

        void Update()
        {
	        // Remote avatars, and the local one while the user is typing, skip all input handling.
	        if (!_isMine || DesktopUser.Instance.Texting)
		        return;

            UpdateThirdPerson(_inputData);
        }


        void UpdateThirdPerson(MouseInputData _mouseInputData)
        {
        	#region movement and rotation
        	float userHeight = ReactiveStruct.GetGlobalValue<float>("KBUI", "UserHeight");
        	// Scales uniformly against 1.83; for example, a height of 1.5 gives about 0.82.
        	_body.transform.localScale = new Vector3(userHeight / 1.83f, userHeight / 1.83f, userHeight / 1.83f);
        	
            float downwardAdjustment = userHeight - 0.1f;
            
            // 2 × 1.6 = 3.2 units per second, which takes about 0.32 s to reach at an acceleration
            // of 10 per second.
            float MaxSpeed = MinMovingSpeed * 1.6f;
            float accelerationRate = 10f;
            
            if (CheckForInputs())
            {
            	// ramp up
	            if (_currentSpeed < MaxSpeed)
	            {
		            // Can pass MaxSpeed by one frame's increment before the else branch clamps it
		            // on the next frame.
		            _currentSpeed += Time.deltaTime * accelerationRate;
	            }
	            else
		            _currentSpeed = MaxSpeed;
            }
            else
            {
	            // Releasing every key stops the avatar at once, with no deceleration.
	            _currentSpeed = 0;
            }
            // Moves the unsmoothed target relative to the camera, then turns the mesh.
            WASDControls(_targetTransform.transform, DesktopCameraController.Instance.Cam.transform, _mesh);
            CharacterWASDRot(_mesh);
            #endregion

            #region reset handling
            // Runs after the input step, so a reset overrides any WASD or Q/E movement made this
            // frame.
            if (_resettingPos)
            {
	            _targetTransform.transform.position = _resetTargetPosition;
            }

            if (_resettingPos)
            {
	            // are we close enough to stop resetting down
	            if ((new Vector2(_body.transform.position.x, _body.transform.position.z) - new Vector2(_resetTargetPosition.x, _resetTargetPosition.z)).magnitude < 0.05f)
	            {
		            _resettingPos = false;
	            }
            }
            #endregion

            #region floor fall fix
            RaycastHit hit;
            if (RenderTools.RaycastWithTolerance(_targetTransform.transform.position, Vector3.down, out hit, 1000,
	            LayerMask.GetMask("Inspection", "ModelViewRoom", "WalkableUGC"), 0.3f))
            {
	            // resync to floor if we are very above it
	            if (hit.point.y + downwardAdjustment < _targetTransform.transform.position.y + 0.5f)
	            {
		            _targetTransform.transform.position = hit.point + new Vector3(0, downwardAdjustment, 0);
	            }
            }
            #endregion
            
            // Applies the smoothed result to the visible body last, after every adjustment to the
            // target.
            SmoothUpdate();
        }

        /// <summary>
        /// Check for WASDQE inputs
        /// </summary>
        /// <returns></returns>
        bool CheckForInputs()
        {
            // Arrow keys count toward the speed ramp, but the direction below is read only from
            // WASD and Q/E.
            if ((Input.GetKey(KeyCode.W)) || (Input.GetKey(KeyCode.A)) || (Input.GetKey(KeyCode.S)) ||
                (Input.GetKey(KeyCode.D)) || (Input.GetKey(KeyCode.Q)) || (Input.GetKey(KeyCode.E)) ||
                (Input.GetKey(KeyCode.UpArrow)) || (Input.GetKey(KeyCode.DownArrow)) ||
                (Input.GetKey(KeyCode.LeftArrow)) || (Input.GetKey(KeyCode.RightArrow)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Builds a flat direction from WASD relative to the camera and scales it by speed and
        /// frame time. Before applying it, the method asks CollideWithWall for the probe nearest a
        /// wall. If there is one, SlideOnWall either redirects the step along the wall or cancels
        /// the whole call, Q/E included. Q/E then add vertical movement at the same speed.
        /// </summary>
        void WASDControls(Transform movingTrans, Transform referenceTrans, Transform mesh = null)
        {
            Transform _camTransform = referenceTrans;

            Vector3 targetDir = Vector3.zero;

            if (Input.GetKey(KeyCode.W))
            {
                targetDir += _camTransform.forward;
            }
            if (Input.GetKey(KeyCode.S))
            {
                targetDir -= _camTransform.forward;
            }
            if (Input.GetKey(KeyCode.A))
            {
                targetDir -= _camTransform.right;
            }
            if (Input.GetKey(KeyCode.D))
            {
                targetDir += _camTransform.right;
            }

            // Dropping Y keeps camera pitch from slowing movement; opposite keys cancel to a zero
            // vector, which Normalize leaves at zero, and diagonals get the same speed as straight
            // moves.
            targetDir = new Vector3(targetDir.x, 0, targetDir.z);
            targetDir.Normalize();

            // Shift doubles the speed; for example, 3.2 becomes 6.4.
            float currentSpeed = _currentSpeed * (Input.GetKey(KeyCode.LeftShift) ? 2 : 1);

            Vector3 movedir = targetDir * Time.deltaTime * currentSpeed;
            // -1 when no probe is within 0.3 of a wall.
            int collideWall = CollideWithWall(movedir, mesh);

            if (collideWall != -1)
            {
                Transform colliderTrans = null;
                if (collideWall == 0)
                {
                    colliderTrans = _chest;
                }
                else if (collideWall == 1)
                {
                    colliderTrans = _left;
                }
                else if(collideWall == 2)
                {
                    colliderTrans = _right;
                }
                else if(collideWall == 3)
                {
                    colliderTrans = _cornerL;
                }
                else if(collideWall == 4)
                {
                    colliderTrans = _cornerR;
                }

                // SlideOnWall leaves movedir as a unit direction, so it is rescaled by frame time
                // and speed here.
                if (SlideOnWall(ref movedir, colliderTrans))
                {
                    movedir = new Vector3(movedir.x, 0, movedir.z);
                    movedir = movedir * Time.deltaTime * currentSpeed;
                }
                else
                {
                    // Blocked: no horizontal or vertical movement this frame.
                    return;
                }
            }

            movingTrans.position += movedir;

            if (Input.GetKey(KeyCode.Q))
            {
                movingTrans.position += Vector3.up * Time.deltaTime * currentSpeed;
            }
            if (Input.GetKey(KeyCode.E))
            {
                movingTrans.position -= Vector3.up * Time.deltaTime * currentSpeed;
            }

        }
        /// <summary>
        /// character controller adjustment
        /// </summary>
        void CharacterWASDRot(Transform mesh)
        {
            // Stays 0, so each angle is just the key's offset plus the camera's yaw.
            float offsetangle = 0;

            Vector3 calculatedangle = mesh.eulerAngles;

            // The yaw offsets are W 0, D 90, S 180 and A 270, with the diagonals between;
            // combinations not listed, such as W+S, three keys, or Q/E alone, keep the current
            // rotation.
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.E))
            {
                if (Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S) && !Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.D))
                {
                    calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 0), 0);
                }
                else if (!Input.GetKey(KeyCode.W) && Input.GetKey(KeyCode.S) && !Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.D))
                {
                    calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 180), 0);
                }
                else if (!Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S) && Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.D))
                {
                    calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 270), 0);
                }
                else if (!Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S) && !Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.D))
                {
                    calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 90), 0);
                }
                else if (Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S) && Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.D))
                {
                    calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 315), 0);
                }
                else if (Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S) && !Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.D))
                {
                    calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 45f), 0);
                }
                else if (!Input.GetKey(KeyCode.W) && Input.GetKey(KeyCode.S) && Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.D))
                {
                    calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 225), 0);
                }
                else if (!Input.GetKey(KeyCode.W) && Input.GetKey(KeyCode.S) && !Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.D))
                {
                    calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 135), 0);
                }
            }
            else //"IDLE"
            {
                // With no key held, the model turns back to the camera's yaw.
                calculatedangle = new Vector3(0, OffSetRotationAngle(offsetangle, 0), 0);
            }


            // Smoothing factor 0.05 × 1.5 = 0.075.
            mesh.transform.rotation = _rotationSmoother.smooth(Quaternion.Euler(calculatedangle), Time.deltaTime,
                RotationalSmoothing * 1.5f);
        }

        /// <summary>
        /// Check Collision with wall
        /// </summary>
        /// <param name="movedir"></param>
        /// <returns></returns>
        public int CollideWithWall(Vector3 movedir, Transform mesh)
        {
            List<float> wallChecks = new List<float>();
            wallChecks.Add(WallCheck(movedir, _chest));
            wallChecks.Add(WallCheck(movedir, _left));
            wallChecks.Add(WallCheck(movedir, _right));
            wallChecks.Add(WallCheck(movedir, _cornerL));
            wallChecks.Add(WallCheck(movedir, _cornerR));

            // Equal to WallCheck's no-hit value, so a probe without a hit never replaces it.
            float minDist = 999999;
            int minIndex = -1;

            for (int i = 0; i < wallChecks.Count; i++)
            {
                if (wallChecks[i] < minDist)
                {
                    minIndex = i;
                    minDist = wallChecks[i];
                }
            }
            return minIndex;
        }

        private float WallCheck(Vector3 movedir, Transform referenceTrans)
        {
            RaycastHit hit = new RaycastHit();

            movedir.Normalize();
            // The ray is 1 long, but only hits closer than 0.3 count.
            if (Physics.Raycast(referenceTrans.position, movedir, out hit, 1f, LayerMask.GetMask("Inspection", "WalkableUGC")))
            {
                if (hit.distance < 0.3f)
                {
                    return hit.distance;
                }
            }
            return 999999;
        }

        /// <summary>
        /// Given the probe nearest a wall, replaces movedir with a flat unit direction along that
        /// wall and reports whether sliding is allowed. Two parallel rays from either side of the
        /// chest first detect a corner: if the step projected onto their two surfaces points in
        /// clearly different directions, movedir is zeroed and false is returned.
        /// </summary>
        bool SlideOnWall(ref Vector3 movedir, Transform mesh)
        {
            RaycastHit hit = new RaycastHit();

            bool slide = true;

            // Supplies the wall normal used below for the slide test and the projection.
            RaycastWrapper.Raycast(mesh.position, movedir.normalized, out hit, 1.0f, LayerMask.GetMask("Inspection", "WalkableUGC"));

            RaycastHit rt = new RaycastHit();
            RaycastHit lt = new RaycastHit();

            bool lockup = false;

            // The two rays start 0.015 to either side along the probe's right axis.
            if (RaycastWrapper.Raycast(_chest.position - mesh.right * 0.015f, movedir.normalized, out rt, 1.0f, LayerMask.GetMask("Inspection", "WalkableUGC")))
            {
                if (RaycastWrapper.Raycast(_chest.position + mesh.right * 0.015f, movedir.normalized, out lt, 1.0f, LayerMask.GetMask("Inspection", "WalkableUGC")))
                {
                    Vector3 normlt = Vector3.ProjectOnPlane(movedir, rt.normal);
                    Vector3 normrt = Vector3.ProjectOnPlane(movedir, lt.normal);

                    // Below 0.2, the two projected directions differ by more than about 78
                    // degrees, as on the two faces of an inside corner.
                    if (Vector3.Dot(normlt.normalized, normrt.normalized) < 0.2f)
                    {
                        lockup = true;

                        movedir = new Vector3(0, 0, 0);

                        return false;
                    }
                    else
                    {
                        lockup = false;
                    }
                }
            }
            movedir.Normalize();
            // Slides unless the move is nearly head-on, where -0.85 is about 148 degrees between
            // the move and the normal; head-on gives -1 and no slide, while 45 degrees into the
            // wall gives about -0.71 and a slide.
            if (Vector3.Dot(movedir, hit.normal) > -0.85f)
            {
                slide = true;

            }
            else
            {
                slide = false;

            }

            if (!lockup)
            {
                // Removes the part of the move that goes into the wall, leaving motion along it.
                Vector3 normal = Vector3.ProjectOnPlane(movedir, hit.normal);
                movedir = normal;
                movedir = new Vector3(movedir.x, 0, movedir.z);
                movedir.Normalize();
            }

            return slide;
        }

        private float OffSetRotationAngle(float offsetamout, float turnangle)
        {
            // Camera yaw plus the key angle; for example, a camera at 30 with D held gives 120.
            return offsetamout + turnangle + DesktopCameraController.Instance.Cam.transform.eulerAngles.y;
        }

        /// <summary>
        /// Teleports the avatar. _body is set to pos, but SmoothUpdate at the end rewrites it from
        /// the smoother state. With smooth, the target is pinned to pos in each Update until the
        /// body arrives; without it, the target and the X/Z smoother jump too, so the body does not
        /// glide.
        /// </summary>
        public void ResetPosition(Vector3 pos, bool smooth = true)
        {
	        _body.transform.position = pos;
	        // this will right the smoother state for the y since it handles discontinuities specially;
	        // the x/z handling is below
	        _positionSmootherY.reset(pos.y);

	        // Lets the IK rig resync to the moved body.
	        _mesh.GetComponent<IKController>().ResetBodyPosition();
	        
	        // if we are skipping the smooth, reset the smoother's notion of what we are at, so we
	        // don't 'glide' to get there
	        if (!smooth)
	        {
		        _targetTransform.transform.position = pos;
		        _positionSmoother.reset(pos);
	        }
	        
	        _resetTargetPosition = pos;
	        // Cleared again in UpdateThirdPerson once the body is within 0.05 on X/Z.
	        _resettingPos = smooth;
	        
	        // update for our new smoother state so not laggy when camera stops after *this* frame
	        SmoothUpdate();
        }

        /// <summary>
        /// The only place _body is written during play; every other step moves _targetTransform.
        /// </summary>
        private void SmoothUpdate()
        {
	        // isntead of moving the object directly here, we move it according to the smoothed vector
	        // end result is a slightly delayed movement, which conveys an illusion of characters having
	        // a certain 'mass' to the viewer
	        var p1 = _positionSmoother.smooth(_targetTransform.transform.position, Time.deltaTime,
		        (_resettingPos? 0.2f : 0.05f), 0.004f);
        	// because the vertical value uses a different smoothing function it needs to be applied
        	// separately
        	_body.transform.position = new Vector3(p1.x, _positionSmootherY.smooth(p1.y, Time.deltaTime, 0.05f, 1f, 0.004f),
        		p1.z);	        
        }


        private void EtchLogo()
        {
            // Loads the logo, makes it readable and hands it to the LogoAdder under _body.
            Texture2D _logoTexture = TutorialPlayer.LoadTexture(GlobalData.Settings.companyLogo, true);
            _logoTexture = TutorialPlayer.MakeReadableTexture(_logoTexture);
            _body.GetComponentInChildren<LogoAdder>().AddLogo(_logoTexture);
        }
    }

}
