/*
 * Exposes a native VR runtime to C# as one static class: apart from the two DisposeObject helpers,
 * every member forwards to a QuaviTraPINVOKE entry point and converts the result. Wrapped
 * arguments cross as their native pointers from getCPtr. Native object pointers come back as
 * IntPtr and are wrapped in a vr* object only when non-zero; otherwise the caller gets null. Many
 * calls then check SWIGPendingException, which rethrows an error recorded during the native call
 * before the return value reaches the caller. Constants come from native getters: properties read
 * them on every access, and the readonly fields at the end read them once.
 */
using System;

/// <summary>
/// Holds no state of its own. Every value comes from the native side at call time or, for the
/// readonly fields, at type initialization.
/// </summary>
public class QuaviTra {
  /// <summary>
  /// Disposes the object and also clears the caller's variable through ref. A second call with the
  /// same variable then finds null and does nothing. Example: after DisposeObject(ref m), m ==
  /// null, and DisposeObject(ref m) again is a no-op.
  /// </summary>
  public static void DisposeObject<T>(ref T iObject) where T : class, IDisposable {
    if (iObject != null) {
      iObject.Dispose();
      iObject = null;
    }
  }

  /// <summary>
  /// Without ref, the caller's variable can't be cleared, so it still refers to the disposed
  /// object. Passing that variable again calls Dispose a second time.
  /// </summary>
  public static void DisposeObject<T>(T iObject) where T : class, IDisposable {
    if (iObject != null) {
      iObject.Dispose();
    }
  }

  /// <summary>
  /// Each read calls the native getter again; nothing is cached, unlike the readonly fields at the
  /// end of the class. The float values and the double (…D) values come from separate native
  /// getters.
  /// </summary>
  public static float EPSILON {
    get {
      return QuaviTraPINVOKE.EPSILON_get();
    } 
  }

  public static double EPSILOND {
    get {
      return QuaviTraPINVOKE.EPSILOND_get();
    } 
  }

  public static float EPSILON_PERCENTAGE {
    get {
      return QuaviTraPINVOKE.EPSILON_PERCENTAGE_get();
    } 
  }

  public static double EPSILON_PERCENTAGED {
    get {
      return QuaviTraPINVOKE.EPSILON_PERCENTAGED_get();
    } 
  }

  public static float DegToRad(float iDeg) {
    return QuaviTraPINVOKE.DegToRad(iDeg);
  }

  public static float RadToDeg(float iRad) {
    return QuaviTraPINVOKE.RadToDeg(iRad);
  }

  public static float Clampf(float iVal, float iMin, float iMax) {
    return QuaviTraPINVOKE.Clampf(iVal, iMin, iMax);
  }

  public static double Clampd(double iVal, double iMin, double iMax) {
    return QuaviTraPINVOKE.Clampd(iVal, iMin, iMax);
  }

  /// <summary>
  /// Takes an explicit tolerance. The overloads that drop the last argument (Equivalent,
  /// Equivalentd, Snap, Snapd) call separate …_SWIG_1 entry points, and no default tolerance is
  /// supplied on the managed side.
  /// </summary>
  public static bool Equivalent(float iVal1, float iVal2, float epsilon) {
    return QuaviTraPINVOKE.Equivalent__SWIG_0(iVal1, iVal2, epsilon);
  }

  public static bool Equivalent(float iVal1, float iVal2) {
    return QuaviTraPINVOKE.Equivalent__SWIG_1(iVal1, iVal2);
  }

  public static bool Equivalentd(double iVal1, double iVal2, double epsilon) {
    return QuaviTraPINVOKE.Equivalentd__SWIG_0(iVal1, iVal2, epsilon);
  }

  public static bool Equivalentd(double iVal1, double iVal2) {
    return QuaviTraPINVOKE.Equivalentd__SWIG_1(iVal1, iVal2);
  }

  public static float Snap(float iVal, float iSnappedValue, float iEpsilon) {
    return QuaviTraPINVOKE.Snap__SWIG_0(iVal, iSnappedValue, iEpsilon);
  }

  public static float Snap(float iVal, float iSnappedValue) {
    return QuaviTraPINVOKE.Snap__SWIG_1(iVal, iSnappedValue);
  }

  public static double Snapd(double iVal, double iSnappedValue, double iEpsilon) {
    return QuaviTraPINVOKE.Snapd__SWIG_0(iVal, iSnappedValue, iEpsilon);
  }

  public static double Snapd(double iVal, double iSnappedValue) {
    return QuaviTraPINVOKE.Snapd__SWIG_1(iVal, iSnappedValue);
  }

  public static float Lerp(float iStart, float iEnd, float iWeight) {
    return QuaviTraPINVOKE.Lerp__SWIG_0(iStart, iEnd, iWeight);
  }

  public static double Lerpd(double iStart, double iEnd, double iWeight) {
    return QuaviTraPINVOKE.Lerpd(iStart, iEnd, iWeight);
  }

  /// <summary>
  /// Unlike the scalar Lerp overloads, this one passes the vrVec2 arguments as native pointers and
  /// checks for a pending native exception. If one is pending, it is thrown and ret never reaches
  /// the caller.
  /// </summary>
  public static float Lerp(vrVec2 iP0, vrVec2 iP1, float iX) {
    float ret = QuaviTraPINVOKE.Lerp__SWIG_1(vrVec2.getCPtr(iP0), vrVec2.getCPtr(iP1), iX);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Follows the same pointer-and-check path as the vrVec2 Lerp overload; iXVal is passed by value.
  /// </summary>
  public static float PiecewiseLerp(vrVec2 iP0, vrVec2 iP1, float iXVal) {
    float ret = QuaviTraPINVOKE.PiecewiseLerp(vrVec2.getCPtr(iP0), vrVec2.getCPtr(iP1), iXVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The four source corners and the four …Prim corners are matched by position: top-left,
  /// top-right, bottom-right, bottom-left. Swapping two arguments within one set silently changes
  /// the mapping rather than failing. The result wrapper is built with true, which by the usual
  /// SWIG convention means it owns the native matrix. The kernel and manager wrappers below are
  /// built with false instead.
  /// </summary>
  public static vrMatrix CreateHomographyMatrix4x4(vrVec2 iTopLeft, vrVec2 iTopRight, vrVec2 iBottomRight, vrVec2 iBottomLeft, vrVec2 iTopLeftPrim, vrVec2 iTopRightPrim, vrVec2 iBottomRightPrim, vrVec2 iBottomLeftPrim) {
    vrMatrix ret = new vrMatrix(QuaviTraPINVOKE.CreateHomographyMatrix4x4(vrVec2.getCPtr(iTopLeft), vrVec2.getCPtr(iTopRight), vrVec2.getCPtr(iBottomRight), vrVec2.getCPtr(iBottomLeft), vrVec2.getCPtr(iTopLeftPrim), vrVec2.getCPtr(iTopRightPrim), vrVec2.getCPtr(iBottomRightPrim), vrVec2.getCPtr(iBottomLeftPrim)), true);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static int MTU {
    get {
      return QuaviTraPINVOKE.MTU_get();
    } 
  }

  /// <summary>
  /// The key codes that follow are plain uint values fetched from the native side on every access.
  /// The class holds no number for any of them, so compare input codes against these properties
  /// rather than literals.
  /// </summary>
  public static uint KEYBOARD_DEFAULT_BUTTONS_NB {
    get {
      return QuaviTraPINVOKE.KEYBOARD_DEFAULT_BUTTONS_NB_get();
    } 
  }

  public static uint VRK_ESCAPE {
    get {
      return QuaviTraPINVOKE.VRK_ESCAPE_get();
    } 
  }

  public static uint VRK_1 {
    get {
      return QuaviTraPINVOKE.VRK_1_get();
    } 
  }

  public static uint VRK_2 {
    get {
      return QuaviTraPINVOKE.VRK_2_get();
    } 
  }

  public static uint VRK_3 {
    get {
      return QuaviTraPINVOKE.VRK_3_get();
    } 
  }

  public static uint VRK_4 {
    get {
      return QuaviTraPINVOKE.VRK_4_get();
    } 
  }

  public static uint VRK_5 {
    get {
      return QuaviTraPINVOKE.VRK_5_get();
    } 
  }

  public static uint VRK_6 {
    get {
      return QuaviTraPINVOKE.VRK_6_get();
    } 
  }

  public static uint VRK_7 {
    get {
      return QuaviTraPINVOKE.VRK_7_get();
    } 
  }

  public static uint VRK_8 {
    get {
      return QuaviTraPINVOKE.VRK_8_get();
    } 
  }

  public static uint VRK_9 {
    get {
      return QuaviTraPINVOKE.VRK_9_get();
    } 
  }

  public static uint VRK_0 {
    get {
      return QuaviTraPINVOKE.VRK_0_get();
    } 
  }

  public static uint VRK_MINUS {
    get {
      return QuaviTraPINVOKE.VRK_MINUS_get();
    } 
  }

  public static uint VRK_EQUALS {
    get {
      return QuaviTraPINVOKE.VRK_EQUALS_get();
    } 
  }

  public static uint VRK_BACK {
    get {
      return QuaviTraPINVOKE.VRK_BACK_get();
    } 
  }

  public static uint VRK_TAB {
    get {
      return QuaviTraPINVOKE.VRK_TAB_get();
    } 
  }

  public static uint VRK_Q {
    get {
      return QuaviTraPINVOKE.VRK_Q_get();
    } 
  }

  public static uint VRK_W {
    get {
      return QuaviTraPINVOKE.VRK_W_get();
    } 
  }

  public static uint VRK_E {
    get {
      return QuaviTraPINVOKE.VRK_E_get();
    } 
  }

  public static uint VRK_R {
    get {
      return QuaviTraPINVOKE.VRK_R_get();
    } 
  }

  public static uint VRK_T {
    get {
      return QuaviTraPINVOKE.VRK_T_get();
    } 
  }

  public static uint VRK_Y {
    get {
      return QuaviTraPINVOKE.VRK_Y_get();
    } 
  }

  public static uint VRK_U {
    get {
      return QuaviTraPINVOKE.VRK_U_get();
    } 
  }

  public static uint VRK_I {
    get {
      return QuaviTraPINVOKE.VRK_I_get();
    } 
  }

  public static uint VRK_O {
    get {
      return QuaviTraPINVOKE.VRK_O_get();
    } 
  }

  public static uint VRK_P {
    get {
      return QuaviTraPINVOKE.VRK_P_get();
    } 
  }

  public static uint VRK_LBRACKET {
    get {
      return QuaviTraPINVOKE.VRK_LBRACKET_get();
    } 
  }

  public static uint VRK_RBRACKET {
    get {
      return QuaviTraPINVOKE.VRK_RBRACKET_get();
    } 
  }

  public static uint VRK_RETURN {
    get {
      return QuaviTraPINVOKE.VRK_RETURN_get();
    } 
  }

  public static uint VRK_LCONTROL {
    get {
      return QuaviTraPINVOKE.VRK_LCONTROL_get();
    } 
  }

  public static uint VRK_A {
    get {
      return QuaviTraPINVOKE.VRK_A_get();
    } 
  }

  public static uint VRK_S {
    get {
      return QuaviTraPINVOKE.VRK_S_get();
    } 
  }

  public static uint VRK_D {
    get {
      return QuaviTraPINVOKE.VRK_D_get();
    } 
  }

  public static uint VRK_F {
    get {
      return QuaviTraPINVOKE.VRK_F_get();
    } 
  }

  public static uint VRK_G {
    get {
      return QuaviTraPINVOKE.VRK_G_get();
    } 
  }

  public static uint VRK_H {
    get {
      return QuaviTraPINVOKE.VRK_H_get();
    } 
  }

  public static uint VRK_J {
    get {
      return QuaviTraPINVOKE.VRK_J_get();
    } 
  }

  public static uint VRK_K {
    get {
      return QuaviTraPINVOKE.VRK_K_get();
    } 
  }

  public static uint VRK_L {
    get {
      return QuaviTraPINVOKE.VRK_L_get();
    } 
  }

  public static uint VRK_SEMICOLON {
    get {
      return QuaviTraPINVOKE.VRK_SEMICOLON_get();
    } 
  }

  public static uint VRK_APOSTROPHE {
    get {
      return QuaviTraPINVOKE.VRK_APOSTROPHE_get();
    } 
  }

  public static uint VRK_GRAVE {
    get {
      return QuaviTraPINVOKE.VRK_GRAVE_get();
    } 
  }

  public static uint VRK_LSHIFT {
    get {
      return QuaviTraPINVOKE.VRK_LSHIFT_get();
    } 
  }

  public static uint VRK_BACKSLASH {
    get {
      return QuaviTraPINVOKE.VRK_BACKSLASH_get();
    } 
  }

  public static uint VRK_Z {
    get {
      return QuaviTraPINVOKE.VRK_Z_get();
    } 
  }

  public static uint VRK_X {
    get {
      return QuaviTraPINVOKE.VRK_X_get();
    } 
  }

  public static uint VRK_C {
    get {
      return QuaviTraPINVOKE.VRK_C_get();
    } 
  }

  public static uint VRK_V {
    get {
      return QuaviTraPINVOKE.VRK_V_get();
    } 
  }

  public static uint VRK_B {
    get {
      return QuaviTraPINVOKE.VRK_B_get();
    } 
  }

  public static uint VRK_N {
    get {
      return QuaviTraPINVOKE.VRK_N_get();
    } 
  }

  public static uint VRK_M {
    get {
      return QuaviTraPINVOKE.VRK_M_get();
    } 
  }

  public static uint VRK_COMMA {
    get {
      return QuaviTraPINVOKE.VRK_COMMA_get();
    } 
  }

  public static uint VRK_PERIOD {
    get {
      return QuaviTraPINVOKE.VRK_PERIOD_get();
    } 
  }

  public static uint VRK_SLASH {
    get {
      return QuaviTraPINVOKE.VRK_SLASH_get();
    } 
  }

  public static uint VRK_RSHIFT {
    get {
      return QuaviTraPINVOKE.VRK_RSHIFT_get();
    } 
  }

  public static uint VRK_MULTIPLY {
    get {
      return QuaviTraPINVOKE.VRK_MULTIPLY_get();
    } 
  }

  public static uint VRK_LMENU {
    get {
      return QuaviTraPINVOKE.VRK_LMENU_get();
    } 
  }

  public static uint VRK_ALTLEFT {
    get {
      return QuaviTraPINVOKE.VRK_ALTLEFT_get();
    } 
  }

  public static uint VRK_SPACE {
    get {
      return QuaviTraPINVOKE.VRK_SPACE_get();
    } 
  }

  public static uint VRK_CAPITAL {
    get {
      return QuaviTraPINVOKE.VRK_CAPITAL_get();
    } 
  }

  public static uint VRK_F1 {
    get {
      return QuaviTraPINVOKE.VRK_F1_get();
    } 
  }

  public static uint VRK_F2 {
    get {
      return QuaviTraPINVOKE.VRK_F2_get();
    } 
  }

  public static uint VRK_F3 {
    get {
      return QuaviTraPINVOKE.VRK_F3_get();
    } 
  }

  public static uint VRK_F4 {
    get {
      return QuaviTraPINVOKE.VRK_F4_get();
    } 
  }

  public static uint VRK_F5 {
    get {
      return QuaviTraPINVOKE.VRK_F5_get();
    } 
  }

  public static uint VRK_F6 {
    get {
      return QuaviTraPINVOKE.VRK_F6_get();
    } 
  }

  public static uint VRK_F7 {
    get {
      return QuaviTraPINVOKE.VRK_F7_get();
    } 
  }

  public static uint VRK_F8 {
    get {
      return QuaviTraPINVOKE.VRK_F8_get();
    } 
  }

  public static uint VRK_F9 {
    get {
      return QuaviTraPINVOKE.VRK_F9_get();
    } 
  }

  public static uint VRK_F10 {
    get {
      return QuaviTraPINVOKE.VRK_F10_get();
    } 
  }

  public static uint VRK_NUMLOCK {
    get {
      return QuaviTraPINVOKE.VRK_NUMLOCK_get();
    } 
  }

  public static uint VRK_SCROLL {
    get {
      return QuaviTraPINVOKE.VRK_SCROLL_get();
    } 
  }

  public static uint VRK_NUMPAD7 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD7_get();
    } 
  }

  public static uint VRK_NUMPAD8 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD8_get();
    } 
  }

  public static uint VRK_NUMPAD9 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD9_get();
    } 
  }

  public static uint VRK_SUBTRACT {
    get {
      return QuaviTraPINVOKE.VRK_SUBTRACT_get();
    } 
  }

  public static uint VRK_NUMPAD4 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD4_get();
    } 
  }

  public static uint VRK_NUMPAD5 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD5_get();
    } 
  }

  public static uint VRK_NUMPAD6 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD6_get();
    } 
  }

  public static uint VRK_ADD {
    get {
      return QuaviTraPINVOKE.VRK_ADD_get();
    } 
  }

  public static uint VRK_NUMPAD1 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD1_get();
    } 
  }

  public static uint VRK_NUMPAD2 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD2_get();
    } 
  }

  public static uint VRK_NUMPAD3 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD3_get();
    } 
  }

  public static uint VRK_NUMPAD0 {
    get {
      return QuaviTraPINVOKE.VRK_NUMPAD0_get();
    } 
  }

  public static uint VRK_DECIMAL {
    get {
      return QuaviTraPINVOKE.VRK_DECIMAL_get();
    } 
  }

  public static uint VRK_OEM_102 {
    get {
      return QuaviTraPINVOKE.VRK_OEM_102_get();
    } 
  }

  public static uint VRK_F11 {
    get {
      return QuaviTraPINVOKE.VRK_F11_get();
    } 
  }

  public static uint VRK_F12 {
    get {
      return QuaviTraPINVOKE.VRK_F12_get();
    } 
  }

  public static uint VRK_F13 {
    get {
      return QuaviTraPINVOKE.VRK_F13_get();
    } 
  }

  public static uint VRK_F14 {
    get {
      return QuaviTraPINVOKE.VRK_F14_get();
    } 
  }

  public static uint VRK_F15 {
    get {
      return QuaviTraPINVOKE.VRK_F15_get();
    } 
  }

  public static uint VRK_KANA {
    get {
      return QuaviTraPINVOKE.VRK_KANA_get();
    } 
  }

  public static uint VRK_ABNT_C1 {
    get {
      return QuaviTraPINVOKE.VRK_ABNT_C1_get();
    } 
  }

  public static uint VRK_CONVERT {
    get {
      return QuaviTraPINVOKE.VRK_CONVERT_get();
    } 
  }

  public static uint VRK_NOCONVERT {
    get {
      return QuaviTraPINVOKE.VRK_NOCONVERT_get();
    } 
  }

  public static uint VRK_YEN {
    get {
      return QuaviTraPINVOKE.VRK_YEN_get();
    } 
  }

  public static uint VRK_ABNT_C2 {
    get {
      return QuaviTraPINVOKE.VRK_ABNT_C2_get();
    } 
  }

  public static uint VRK_NUMPADEQUALS {
    get {
      return QuaviTraPINVOKE.VRK_NUMPADEQUALS_get();
    } 
  }

  public static uint VRK_PREVTRACK {
    get {
      return QuaviTraPINVOKE.VRK_PREVTRACK_get();
    } 
  }

  public static uint VRK_AT {
    get {
      return QuaviTraPINVOKE.VRK_AT_get();
    } 
  }

  public static uint VRK_COLON {
    get {
      return QuaviTraPINVOKE.VRK_COLON_get();
    } 
  }

  public static uint VRK_UNDERLINE {
    get {
      return QuaviTraPINVOKE.VRK_UNDERLINE_get();
    } 
  }

  public static uint VRK_KANJI {
    get {
      return QuaviTraPINVOKE.VRK_KANJI_get();
    } 
  }

  public static uint VRK_STOP {
    get {
      return QuaviTraPINVOKE.VRK_STOP_get();
    } 
  }

  public static uint VRK_AX {
    get {
      return QuaviTraPINVOKE.VRK_AX_get();
    } 
  }

  public static uint VRK_UNLABELED {
    get {
      return QuaviTraPINVOKE.VRK_UNLABELED_get();
    } 
  }

  public static uint VRK_NEXTTRACK {
    get {
      return QuaviTraPINVOKE.VRK_NEXTTRACK_get();
    } 
  }

  public static uint VRK_NUMPADENTER {
    get {
      return QuaviTraPINVOKE.VRK_NUMPADENTER_get();
    } 
  }

  public static uint VRK_RCONTROL {
    get {
      return QuaviTraPINVOKE.VRK_RCONTROL_get();
    } 
  }

  public static uint VRK_MUTE {
    get {
      return QuaviTraPINVOKE.VRK_MUTE_get();
    } 
  }

  public static uint VRK_CALCULATOR {
    get {
      return QuaviTraPINVOKE.VRK_CALCULATOR_get();
    } 
  }

  public static uint VRK_PLAYPAUSE {
    get {
      return QuaviTraPINVOKE.VRK_PLAYPAUSE_get();
    } 
  }

  public static uint VRK_MEDIASTOP {
    get {
      return QuaviTraPINVOKE.VRK_MEDIASTOP_get();
    } 
  }

  public static uint VRK_VOLUMEDOWN {
    get {
      return QuaviTraPINVOKE.VRK_VOLUMEDOWN_get();
    } 
  }

  public static uint VRK_VOLUMEUP {
    get {
      return QuaviTraPINVOKE.VRK_VOLUMEUP_get();
    } 
  }

  public static uint VRK_WEBHOME {
    get {
      return QuaviTraPINVOKE.VRK_WEBHOME_get();
    } 
  }

  public static uint VRK_NUMPADCOMMA {
    get {
      return QuaviTraPINVOKE.VRK_NUMPADCOMMA_get();
    } 
  }

  public static uint VRK_DIVIDE {
    get {
      return QuaviTraPINVOKE.VRK_DIVIDE_get();
    } 
  }

  public static uint VRK_SYSRQ {
    get {
      return QuaviTraPINVOKE.VRK_SYSRQ_get();
    } 
  }

  public static uint VRK_RMENU {
    get {
      return QuaviTraPINVOKE.VRK_RMENU_get();
    } 
  }

  public static uint VRK_ALTRIGHT {
    get {
      return QuaviTraPINVOKE.VRK_ALTRIGHT_get();
    } 
  }

  public static uint VRK_PAUSE {
    get {
      return QuaviTraPINVOKE.VRK_PAUSE_get();
    } 
  }

  public static uint VRK_HOME {
    get {
      return QuaviTraPINVOKE.VRK_HOME_get();
    } 
  }

  public static uint VRK_UP {
    get {
      return QuaviTraPINVOKE.VRK_UP_get();
    } 
  }

  public static uint VRK_PRIOR {
    get {
      return QuaviTraPINVOKE.VRK_PRIOR_get();
    } 
  }

  public static uint VRK_LEFT {
    get {
      return QuaviTraPINVOKE.VRK_LEFT_get();
    } 
  }

  public static uint VRK_RIGHT {
    get {
      return QuaviTraPINVOKE.VRK_RIGHT_get();
    } 
  }

  public static uint VRK_END {
    get {
      return QuaviTraPINVOKE.VRK_END_get();
    } 
  }

  public static uint VRK_DOWN {
    get {
      return QuaviTraPINVOKE.VRK_DOWN_get();
    } 
  }

  public static uint VRK_NEXT {
    get {
      return QuaviTraPINVOKE.VRK_NEXT_get();
    } 
  }

  public static uint VRK_INSERT {
    get {
      return QuaviTraPINVOKE.VRK_INSERT_get();
    } 
  }

  public static uint VRK_DELETE {
    get {
      return QuaviTraPINVOKE.VRK_DELETE_get();
    } 
  }

  public static uint VRK_LWIN {
    get {
      return QuaviTraPINVOKE.VRK_LWIN_get();
    } 
  }

  public static uint VRK_RWIN {
    get {
      return QuaviTraPINVOKE.VRK_RWIN_get();
    } 
  }

  public static uint VRK_APPS {
    get {
      return QuaviTraPINVOKE.VRK_APPS_get();
    } 
  }

  public static uint VRK_POWER {
    get {
      return QuaviTraPINVOKE.VRK_POWER_get();
    } 
  }

  public static uint VRK_SLEEP {
    get {
      return QuaviTraPINVOKE.VRK_SLEEP_get();
    } 
  }

  public static uint VRK_WAKE {
    get {
      return QuaviTraPINVOKE.VRK_WAKE_get();
    } 
  }

  public static uint VRK_WEBSEARCH {
    get {
      return QuaviTraPINVOKE.VRK_WEBSEARCH_get();
    } 
  }

  public static uint VRK_WEBFAVORITES {
    get {
      return QuaviTraPINVOKE.VRK_WEBFAVORITES_get();
    } 
  }

  public static uint VRK_WEBREFRESH {
    get {
      return QuaviTraPINVOKE.VRK_WEBREFRESH_get();
    } 
  }

  public static uint VRK_WEBSTOP {
    get {
      return QuaviTraPINVOKE.VRK_WEBSTOP_get();
    } 
  }

  public static uint VRK_WEBFORWARD {
    get {
      return QuaviTraPINVOKE.VRK_WEBFORWARD_get();
    } 
  }

  public static uint VRK_WEBBACK {
    get {
      return QuaviTraPINVOKE.VRK_WEBBACK_get();
    } 
  }

  public static uint VRK_MYCOMPUTER {
    get {
      return QuaviTraPINVOKE.VRK_MYCOMPUTER_get();
    } 
  }

  public static uint VRK_MAIL {
    get {
      return QuaviTraPINVOKE.VRK_MAIL_get();
    } 
  }

  public static uint VRK_MEDIASELECT {
    get {
      return QuaviTraPINVOKE.VRK_MEDIASELECT_get();
    } 
  }

  /// <summary>
  /// Each read marshals the native tag into a new managed string.
  /// </summary>
  public static string VR_SYSTEM_CENTER_NODE_TAG {
    get {
      return QuaviTraPINVOKE.VR_SYSTEM_CENTER_NODE_TAG_get();
    } 
  }

  public static string VR_VIRTUAL_WORLD_NODE_TAG {
    get {
      return QuaviTraPINVOKE.VR_VIRTUAL_WORLD_NODE_TAG_get();
    } 
  }

  public static string VR_HEAD_NODE_TAG {
    get {
      return QuaviTraPINVOKE.VR_HEAD_NODE_TAG_get();
    } 
  }

  public static string VR_HAND_NODE_TAG {
    get {
      return QuaviTraPINVOKE.VR_HAND_NODE_TAG_get();
    } 
  }

  /// <summary>
  /// Sentinel index read from native code. Its value isn't fixed here, so compare lookup results
  /// against this property.
  /// </summary>
  public static uint VR_INDEX_NOT_FOUND {
    get {
      return QuaviTraPINVOKE.VR_INDEX_NOT_FOUND_get();
    } 
  }

  /// <summary>
  /// Returns null when the native side hands back a zero pointer, so callers must null-check before
  /// using the kernel. The wrapper is built with false, by the usual SWIG convention not owning the
  /// native kernel.
  /// </summary>
  public static vrKernel VRInitialize() {
    IntPtr cPtr = QuaviTraPINVOKE.VRInitialize();
    return (cPtr == IntPtr.Zero) ? null : new vrKernel(cPtr, false);
  }

  /// <summary>
  /// Follows the same null-on-zero rule as VRInitialize. The configuration string is passed as
  /// given.
  /// </summary>
  public static vrKernel VRInitializeWithCfg(string iConfig) {
    IntPtr cPtr = QuaviTraPINVOKE.VRInitializeWithCfg(iConfig);
    return (cPtr == IntPtr.Zero) ? null : new vrKernel(cPtr, false);
  }

  /// <summary>
  /// iArgc travels separately from the array, and nothing here derives it from iArgv.Length, so the
  /// caller keeps the two consistent.
  /// </summary>
  public static vrKernel VRInitializeWithCmdLine(int iArgc, string[] iArgv) {
    IntPtr cPtr = QuaviTraPINVOKE.VRInitializeWithCmdLine(iArgc, iArgv);
    return (cPtr == IntPtr.Zero) ? null : new vrKernel(cPtr, false);
  }

  /// <summary>
  /// Takes no kernel argument. Nothing here clears wrappers obtained earlier from VRKernel or the
  /// manager properties, so they keep the pointers they were built with.
  /// </summary>
  public static void VRDestroy() {
    QuaviTraPINVOKE.VRDestroy();
  }

  /// <summary>
  /// The level is a plain int; no check or mapping happens on the managed side.
  /// </summary>
  public static void VRLog(int iLogLevel, string iMessage) {
    QuaviTraPINVOKE.VRLog(iLogLevel, iMessage);
  }

  /// <summary>
  /// Every get builds a new wrapper around the current native pointer, or returns null if that
  /// pointer is zero. Two reads therefore give different objects, and reference comparison between
  /// them is false even for the same kernel.
  /// </summary>
  public static vrKernel VRKernel {
    get {
      IntPtr cPtr = QuaviTraPINVOKE.VRKernel_get();
      return (cPtr == IntPtr.Zero) ? null : new vrKernel(cPtr, false);
    } 
    // Only the native pointer from getCPtr is handed over; the managed wrapper object itself is
    // not stored anywhere here.
    set {
      QuaviTraPINVOKE.VRKernel_set(vrKernel.getCPtr(value));
    } 
  }

  /// <summary>
  /// Follows the same get/set pattern as VRKernel, as do the other manager properties below. Each
  /// read builds a fresh wrapper with false, or returns null for a zero pointer, and each set
  /// passes only the native pointer.
  /// </summary>
  public static vrClusterManager VRClusterMgr {
    get {
      IntPtr cPtr = QuaviTraPINVOKE.VRClusterMgr_get();
      return (cPtr == IntPtr.Zero) ? null : new vrClusterManager(cPtr, false);
    } 
    set {
      QuaviTraPINVOKE.VRClusterMgr_set(vrClusterManager.getCPtr(value));
    } 
  }

  public static vrDeviceManager VRDeviceMgr {
    get {
      IntPtr cPtr = QuaviTraPINVOKE.VRDeviceMgr_get();
      return (cPtr == IntPtr.Zero) ? null : new vrDeviceManager(cPtr, false);
    } 
    set {
      QuaviTraPINVOKE.VRDeviceMgr_set(vrDeviceManager.getCPtr(value));
    } 
  }

  public static vrDisplayManager VRDisplayMgr {
    get {
      IntPtr cPtr = QuaviTraPINVOKE.VRDisplayMgr_get();
      return (cPtr == IntPtr.Zero) ? null : new vrDisplayManager(cPtr, false);
    } 
    set {
      QuaviTraPINVOKE.VRDisplayMgr_set(vrDisplayManager.getCPtr(value));
    } 
  }

  public static vrInteractionManager VRInteractionMgr {
    get {
      IntPtr cPtr = QuaviTraPINVOKE.VRInteractionMgr_get();
      return (cPtr == IntPtr.Zero) ? null : new vrInteractionManager(cPtr, false);
    } 
    set {
      QuaviTraPINVOKE.VRInteractionMgr_set(vrInteractionManager.getCPtr(value));
    } 
  }

  public static vrPhysicsManager VRPhysicsMgr {
    get {
      IntPtr cPtr = QuaviTraPINVOKE.VRPhysicsMgr_get();
      return (cPtr == IntPtr.Zero) ? null : new vrPhysicsManager(cPtr, false);
    } 
    set {
      QuaviTraPINVOKE.VRPhysicsMgr_set(vrPhysicsManager.getCPtr(value));
    } 
  }

  public static vrSelectionManager VRSelectionMgr {
    get {
      IntPtr cPtr = QuaviTraPINVOKE.VRSelectionMgr_get();
      return (cPtr == IntPtr.Zero) ? null : new vrSelectionManager(cPtr, false);
    } 
    set {
      QuaviTraPINVOKE.VRSelectionMgr_set(vrSelectionManager.getCPtr(value));
    } 
  }

  /// <summary>
  /// Returns whether parsing succeeded and delivers the parsed value through oVal by ref. If the
  /// native call left a pending exception, it is thrown instead, and the bool result is lost.
  /// Usage: bool b = false; if (BoolFromString(s, ref b)) use b.
  /// </summary>
  public static bool BoolFromString(string iStr, ref bool oVal) {
    bool ret = QuaviTraPINVOKE.BoolFromString(iStr, ref oVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool FloatFromString(string iString, ref float oVal) {
    bool ret = QuaviTraPINVOKE.FloatFromString(iString, ref oVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool DoubleFromString(string iString, ref double oVal) {
    bool ret = QuaviTraPINVOKE.DoubleFromString(iString, ref oVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The ref parameter's type bounds what can come back. For example, oVal here can never exceed
  /// uint.MaxValue (4294967295), nor hold a negative number.
  /// </summary>
  public static bool UInt32FromString(string iString, ref uint oVal) {
    bool ret = QuaviTraPINVOKE.UInt32FromString(iString, ref oVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool Int32FromString(string iString, ref int oVal) {
    bool ret = QuaviTraPINVOKE.Int32FromString(iString, ref oVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool UInt64FromString(string iString, ref ulong oVal) {
    bool ret = QuaviTraPINVOKE.UInt64FromString(iString, ref oVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool Int64FromString(string iString, ref long oVal) {
    bool ret = QuaviTraPINVOKE.Int64FromString(iString, ref oVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// oVal is not passed by ref. Its native pointer is handed over as the destination, so the caller
  /// must construct the vrVec2 beforehand. The Vec3, Vec4, Quat and Matrix variants below work the
  /// same way.
  /// </summary>
  public static bool Vec2FromString(string iString, vrVec2 oVal) {
    bool ret = QuaviTraPINVOKE.Vec2FromString(iString, vrVec2.getCPtr(oVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool Vec3FromString(string iString, vrVec3 oVal) {
    bool ret = QuaviTraPINVOKE.Vec3FromString(iString, vrVec3.getCPtr(oVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool Vec4FromString(string iString, vrVec4 oVal) {
    bool ret = QuaviTraPINVOKE.Vec4FromString(iString, vrVec4.getCPtr(oVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool QuatFromString(string iString, vrQuat oVal) {
    bool ret = QuaviTraPINVOKE.QuatFromString(iString, vrQuat.getCPtr(oVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A null oVal cannot provide a destination object for the result, so pass a constructed
  /// vrMatrix.
  /// </summary>
  public static bool MatrixFromString(string iString, vrMatrix oVal) {
    bool ret = QuaviTraPINVOKE.MatrixFromString(iString, vrMatrix.getCPtr(oVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The scalar ToString helpers pass values directly and skip the pending-exception check that the
  /// vector, quaternion and matrix versions below perform.
  /// </summary>
  public static string BoolToString(bool iVal) {
    return QuaviTraPINVOKE.BoolToString(iVal);
  }

  public static string Int32ToString(int iVal) {
    return QuaviTraPINVOKE.Int32ToString(iVal);
  }

  public static string UInt32ToString(uint iVal) {
    return QuaviTraPINVOKE.UInt32ToString(iVal);
  }

  public static string Int64ToString(long iVal) {
    return QuaviTraPINVOKE.Int64ToString(iVal);
  }

  public static string UInt64ToString(ulong iVal) {
    return QuaviTraPINVOKE.UInt64ToString(iVal);
  }

  public static string FloatToString(float iVal) {
    return QuaviTraPINVOKE.FloatToString(iVal);
  }

  public static string DoubleToString(double iVal) {
    return QuaviTraPINVOKE.DoubleToString(iVal);
  }

  /// <summary>
  /// The vector crosses as its native pointer; the text comes back as a new managed string.
  /// </summary>
  public static string Vec2ToString(vrVec2 iVal) {
    string ret = QuaviTraPINVOKE.Vec2ToString(vrVec2.getCPtr(iVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static string Vec3ToString(vrVec3 iVal) {
    string ret = QuaviTraPINVOKE.Vec3ToString(vrVec3.getCPtr(iVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static string Vec4ToString(vrVec4 iVal) {
    string ret = QuaviTraPINVOKE.Vec4ToString(vrVec4.getCPtr(iVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static string QuatToString(vrQuat iVal) {
    string ret = QuaviTraPINVOKE.QuatToString(vrQuat.getCPtr(iVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static string MatrixToString(vrMatrix iVal) {
    string ret = QuaviTraPINVOKE.MatrixToString(vrMatrix.getCPtr(iVal));
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes the axis as a raw uint code, not as a wrapped object.
  /// </summary>
  public static string CSAxisToString(uint iVal) {
    return QuaviTraPINVOKE.CSAxisToString(iVal);
  }

  /// <summary>
  /// This is the text-input variant; DataToBase64 below takes a raw buffer instead.
  /// </summary>
  public static string StringToBase64(string iVal) {
    string ret = QuaviTraPINVOKE.StringToBase64(iVal);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// iBuffer must point to at least iSize readable bytes for the whole call, for example a pinned
  /// managed array or unmanaged memory. Only the raw pointer and the count cross, so no managed
  /// bounds check applies.
  /// </summary>
  public static string DataToBase64(IntPtr iBuffer, uint iSize) {
    return QuaviTraPINVOKE.DataToBase64(iBuffer, iSize);
  }

  public static bool TestFileExistence(string iFilename) {
    bool ret = QuaviTraPINVOKE.TestFileExistence(iFilename);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static void HandleLastError(string iMsg) {
    QuaviTraPINVOKE.HandleLastError(iMsg);
  }

  public static bool IsFileX64(string iFilename) {
    bool ret = QuaviTraPINVOKE.IsFileX64(iFilename);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool GetFileProductVersion(string iFile, string oVersion) {
    return QuaviTraPINVOKE.GetFileProductVersion(iFile, oVersion);
  }

  /// <summary>
  /// The semaphore is an opaque native handle passed through unchanged, together with iName. Pair
  /// each successful wait with a ReleaseSemaphore on the same handle so the count returns to where
  /// it started.
  /// </summary>
  public static bool WaitSemaphore(IntPtr iSemaphore, string iName) {
    bool ret = QuaviTraPINVOKE.WaitSemaphore(iSemaphore, iName);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool ReleaseSemaphore(IntPtr iSemaphore, string iName) {
    bool ret = QuaviTraPINVOKE.ReleaseSemaphore(iSemaphore, iName);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes a target file path plus edition and licensee strings and reports success as a bool.
  /// CheckSignatureFileUnity takes a path and returns a uint code whose meanings this class does
  /// not define.
  /// </summary>
  public static bool CreateSignatureFileUnity(string iFile, string iProductEdition, string iLicensee) {
    bool ret = QuaviTraPINVOKE.CreateSignatureFileUnity(iFile, iProductEdition, iLicensee);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static uint CheckSignatureFileUnity(string iFile) {
    uint ret = QuaviTraPINVOKE.CheckSignatureFileUnity(iFile);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static string GetUnityDataFolder(string iFile) {
    string ret = QuaviTraPINVOKE.GetUnityDataFolder(iFile);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the content as a string and reports a size separately through oSize. Nothing here ties
  /// oSize to the returned string's Length.
  /// </summary>
  public static string FileContent(string iFile, ref uint oSize) {
    string ret = QuaviTraPINVOKE.FileContent(iFile, ref oSize);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes the same three arguments as CreateSignatureFileUnity but returns a string.
  /// </summary>
  public static string CreateHashUnity(string iFile, string iProductEdition, string iLicensee) {
    string ret = QuaviTraPINVOKE.CreateHashUnity(iFile, iProductEdition, iLicensee);
    if (QuaviTraPINVOKE.SWIGPendingException.Pending) throw QuaviTraPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike the properties above, these readonly fields call their native getters once, when
  /// QuaviTra's type initializer runs, no later than the first access to one of them. Later reads
  /// return the captured values. An exception thrown by one of these getters surfaces as a
  /// TypeInitializationException, and the type's static fields stay unusable afterwards.
  /// </summary>
  public static readonly int MOUSE_DEFAULT_AXIS_NB = QuaviTraPINVOKE.MOUSE_DEFAULT_AXIS_NB_get();
  public static readonly int MOUSE_DEFAULT_BUTTONS_NB = QuaviTraPINVOKE.MOUSE_DEFAULT_BUTTONS_NB_get();
  public static readonly int JOYSTICK_DEFAULT_AXIS_NB = QuaviTraPINVOKE.JOYSTICK_DEFAULT_AXIS_NB_get();
  public static readonly int JOYSTICK_DEFAULT_BUTTONS_NB = QuaviTraPINVOKE.JOYSTICK_DEFAULT_BUTTONS_NB_get();
  /// <summary>
  /// These strings are captured once, like the counts above. Compare against these fields instead
  /// of literals, since the text is defined only on the native side.
  /// </summary>
  public static readonly string VR_OK = QuaviTraPINVOKE.VR_OK_get();
  public static readonly string VR_CRIT = QuaviTraPINVOKE.VR_CRIT_get();
  public static readonly string VR_ERR = QuaviTraPINVOKE.VR_ERR_get();
  public static readonly string VR_WARN = QuaviTraPINVOKE.VR_WARN_get();
  public static readonly string VR_INFO = QuaviTraPINVOKE.VR_INFO_get();
  public static readonly string VR_START = QuaviTraPINVOKE.VR_START_get();
  public static readonly string VR_END = QuaviTraPINVOKE.VR_END_get();
  public static readonly string VR_DEPRECATED = QuaviTraPINVOKE.VR_DEPRECATED_get();
}
