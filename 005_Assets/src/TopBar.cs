/*
 * Drives one DOTween animation component forwards or backwards from many public entry points.
 * Every PlayDirectionStep method and Play have identical bodies and act on the same m_Animation,
 * so the step number selects nothing: calling Step05 has the same effect as calling Step40. Each
 * method takes one bool, so any of them can be bound in the Inspector to a UnityEvent that passes
 * a bool, where true reverses the animation.
 */
using DG.Tweening;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation;

public class TopBar : MonoBehaviour
{
	/// <summary>
	/// Must be assigned in the Inspector. Every method dereferences it without a check, so an empty
	/// slot throws on the first call.
	/// </summary>
	public DOTweenAnimation m_Animation;

	/// <summary>
	/// With false this calls DOPlayForward, which runs the component's tweens from their current
	/// position toward the end. With true it calls DOPlayBackwards, which runs them back toward the
	/// start. Once the tween has reached that end, further calls in the same direction have no
	/// visible effect.
	/// </summary>
	public void PlayDirectionStep01(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	/// <summary>
	/// Reversing partway through continues from the current point instead of restarting. For
	/// example, calling with true halfway through returns to the start in about half the duration.
	/// </summary>
	public void PlayDirectionStep02(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep03(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep04(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep05(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep06(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep07(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep08(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep09(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep10(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep11(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep12(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep13(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep14(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep15(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	/// <summary>
	/// There is only one shared animation, so a step does not run separately from the others. A
	/// later call in the opposite direction, from any step, overrides an earlier one.
	/// </summary>
	public void PlayDirectionStep16(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep17(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep18(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep19(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep20(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep21(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep22(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep23(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep24(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep25(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	/// <summary>
	/// This unnumbered entry has the same body as the numbered steps, so a caller can use it in
	/// place of any step with no change in behaviour.
	/// </summary>
	public void Play(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep26(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep27(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep28(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep29(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep30(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep31(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep32(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep33(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep34(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep35(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep36(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	/// <summary>
	/// The high-numbered steps behave exactly like Step01. Rewiring an Inspector event from one
	/// step to another therefore changes nothing at runtime.
	/// </summary>
	public void PlayDirectionStep37(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep38(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep39(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep40(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep41(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	public void PlayDirectionStep42(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}

	/// <summary>
	/// This is the last numbered entry. A new step would need the same body, because no step reads
	/// its own number.
	/// </summary>
	public void PlayDirectionStep43(bool backwards)
	{
		if (!backwards)
		{
			m_Animation.DOPlayForward();
		}
		else
		{
			m_Animation.DOPlayBackwards();
		}
	}
}
