/*
 * Links cancel-key input to a models panel component on the same GameObject. Awake looks up that
 * panel once and stores it, and every later read goes through the stored reference, so Awake must
 * run before any of the reading methods. Update, which Unity calls once per frame, and the many
 * protected helpers each evaluate the panel's IsFilterEnabled and drop the result. The virtual
 * key-release checks poll Unity's Input class against CancelKey, and subclasses can override them
 * to change how cancel is detected.
 */
using UnityEngine;
using WelmeTor.UnityApp.Simulation;

namespace WelmeTor.UnityApp.Simulation
{
	public class PanelContent_ModelsInput : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake by GetComponent. It stays null when the GameObject carries no
		/// PanelContent_Models, and then every read of IsFilterEnabled below throws a
		/// NullReferenceException.
		/// </summary>
		private PanelContent_Models modelsPanel;

		/// <summary>
		/// Public, so Unity serializes it and a value set in the Inspector replaces the Escape
		/// default at load. The key-release checks read it on every call, so a change at runtime
		/// applies to the next check.
		/// </summary>
		public KeyCode CancelKey = KeyCode.Escape;

		/// <summary>
		/// Its type comes from the UIElements namespace rather than an integer mouse index. It
		/// defaults to the right button and, like CancelKey, can be set in the Inspector.
		/// </summary>
		public UnityEngine.UIElements.MouseButton CancelMouse = UnityEngine.UIElements.MouseButton.RightMouse;

		/// <summary>
		/// Input.GetKeyUp is true only during the single frame in which CancelKey is released, so a
		/// caller must poll this from per-frame code such as Update. Calling it twice in the same
		/// frame gives the same answer both times.
		/// </summary>
		protected virtual bool IsCancelKeyReleased1()
		{
			return Input.GetKeyUp(CancelKey);
		}

		/// <summary>
		/// The underscore discard evaluates IsFilterEnabled only for its getter and throws away the
		/// bool. The other ReadModelState methods have this same body.
		/// </summary>
		protected void ReadModelState1()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState2()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState3()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState4()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState5()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState6()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState7()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState8()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState9()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		/// <summary>
		/// Same body as IsCancelKeyReleased1. Because each numbered check is virtual, a subclass
		/// can override any one of them without affecting the others.
		/// </summary>
		protected virtual bool IsCancelKeyReleased2()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState10()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState11()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState12()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased3()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState13()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased4()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState14()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		/// <summary>
		/// Awake runs once when the component loads, before its first Update, which is why the
		/// panel lookup happens here. GetComponent searches only this GameObject, not its parents
		/// or children.
		/// </summary>
		private void Awake()
		{
			modelsPanel = GetComponent<PanelContent_Models>();
		}

		protected virtual bool IsCancelKeyReleased5()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState15()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased6()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState16()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState17()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased7()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased8()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState18()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased9()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState19()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased10()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased11()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState20()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState21()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased12()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased13()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState22()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased14()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased15()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState23()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased16()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased17()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState24()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState25()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState26()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased18()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState27()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased19()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased20()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState39()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		/// <summary>
		/// Returns false on every frame except the release frame, including while the key is still
		/// held down. Releasing any other key never counts.
		/// </summary>
		protected virtual bool IsCancelKeyReleased39()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState40()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased40()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState28()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState29()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState30()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased21()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState31()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased22()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState32()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased23()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased24()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased25()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased26()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased27()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased28()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased29()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased30()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased31()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased32()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState33()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased33()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState34()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased34()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased35()
		{
			return Input.GetKeyUp(CancelKey);
		}

		/// <summary>
		/// Unity calls this once per frame while the component is enabled. Like the helpers, it
		/// only reads IsFilterEnabled, so if Awake found no panel it throws on every frame.
		/// </summary>
		protected void Update()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased36()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected void ReadModelState35()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected virtual bool IsCancelKeyReleased37()
		{
			return Input.GetKeyUp(CancelKey);
		}

		protected virtual bool IsCancelKeyReleased38()
		{
			return Input.GetKeyUp(CancelKey);
		}

		/// <summary>
		/// Calling any ReadModelState before this component's Awake has run, for instance from
		/// another component's Awake that runs first, meets a null modelsPanel.
		/// </summary>
		protected void ReadModelState36()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState37()
		{
			_ = modelsPanel.IsFilterEnabled;
		}

		protected void ReadModelState38()
		{
			_ = modelsPanel.IsFilterEnabled;
		}
	}
}
