/*
 * Drives the system cursor from a mode value. Each frame Update compares the mode with last
 * frame's and, on a change, sets the cursor image, lock state and visibility. Entering EMPTY saves
 * the Windows cursor position and locks the cursor. Leaving EMPTY for PANNING, ORBITING or NORMAL
 * puts the cursor back at that spot. In NORMAL, once a frame passes with no change, the cursor
 * follows isHovering every frame.
 */
using System.Drawing;
using UnityEngine;
using UniRx;

namespace WelmeTor.UnityApp.UI {
public class CursorSpriteManager : MonoBehaviour {
    public static CursorSpriteManager Instance;

    public bool _spriteUpdated = false;
    CURSORSPRITE _currentSpriteMode = CURSORSPRITE.NORMAL;
    CURSORSPRITE previousSpriteMode = CURSORSPRITE.NORMAL;
    public CURSORSPRITE currentSpriteMode {
        get { return _currentSpriteMode; }
        // A mode that differs from last frame's clears _spriteUpdated, so hover handling waits
        // until the new mode has held for a frame.
        set {
            _currentSpriteMode = value;
            if(_currentSpriteMode != previousSpriteMode)
                _spriteUpdated = false; 
        }
    }
    [SerializeField]
    Vector2 _cursorCoord = new Vector2(0, 0);
    public bool isHovering;

    [SerializeField]
    Texture2D _orbitCursor;
    [SerializeField]
    Texture2D _panningCursor;
    [SerializeField]
    Texture2D _linkCursor;
    Vector2 cursorHotspot = new Vector2(47, 47);

    User _user;
    PointerManager _pointer {
        get { return DesktopUser.Instance.Pointer; }
    }

    void Start() {
        Instance = this;
    }

    void Update() {
        // With no local user, the cursor is forced back to normal.
        if(User.LocalInstance == null) {
            currentSpriteMode = CURSORSPRITE.NORMAL;
        }
        
        if(_currentSpriteMode != previousSpriteMode) {
            switch(_currentSpriteMode) {
                case CURSORSPRITE.PANNING:
                    Cursor.SetCursor(_panningCursor, cursorHotspot, CursorMode.Auto);
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                    if(previousSpriteMode == CURSORSPRITE.EMPTY)
                        System.Windows.Forms.Cursor.Position = new System.Drawing.Point(Mathf.RoundToInt(_cursorCoord.x), Mathf.RoundToInt(_cursorCoord.y));
                    break;
                case CURSORSPRITE.ORBITING:
                    Cursor.SetCursor(_orbitCursor, cursorHotspot, CursorMode.Auto);
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                    if(previousSpriteMode == CURSORSPRITE.EMPTY)
                        System.Windows.Forms.Cursor.Position = new System.Drawing.Point(Mathf.RoundToInt(_cursorCoord.x), Mathf.RoundToInt(_cursorCoord.y));
                    break;
                case CURSORSPRITE.EMPTY:
                    // Screen coordinates are saved before locking so they can be restored, because
                    // a locked cursor is held at the window centre.
                    _cursorCoord = new Vector2(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                    break;
                case CURSORSPRITE.TELEPORT:
                    // Teleport hides the cursor but leaves it unlocked.
                    Cursor.visible =false;
                    Cursor.lockState = CursorLockMode.None;
                    break;
                case CURSORSPRITE.NORMAL:
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                    if(previousSpriteMode == CURSORSPRITE.EMPTY)
                        System.Windows.Forms.Cursor.Position = new System.Drawing.Point(Mathf.RoundToInt(_cursorCoord.x), Mathf.RoundToInt(_cursorCoord.y));
                    break;
            }
        } else {
            _spriteUpdated = true;
        }
        // Runs only after a frame with no mode change, so it never overrides an image set in the
        // same frame.
        if(_currentSpriteMode == CURSORSPRITE.NORMAL && _spriteUpdated) {
            if(isHovering) 
                Cursor.SetCursor(_linkCursor, cursorHotspot, CursorMode.Auto);
            else 
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        // Recorded last, so the next frame detects changes against this one.
        previousSpriteMode = _currentSpriteMode;
    }
}
}
