/*
 * Contract for a component that exposes its PlayerInput and a callback for input actions.
 */
using System;
using UnityEngine.InputSystem;

public interface IPlayerInputHandler
{
    PlayerInput GetPlayerInput();
    /// <summary>
    /// Returns a delegate taking the Input System's action callback context.
    /// </summary>
    Action<InputAction.CallbackContext> GetInputCallback();
    void OnActionOne();
    void OnActionTwo();
    void OnActionThree();
}
