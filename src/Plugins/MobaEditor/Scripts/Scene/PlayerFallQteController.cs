/*
 * Runs a timed fall sequence for the player, with two swipe quick-time events and a final impact,
 * and beside it a short NPC sequence ending in a hit. Each frame, Update calls UpdateQte and
 * UpdateNpc, which dispatch on the current stage enum. Each stage handler measures time since the
 * timestamp set by ChangeStage or ChangeNpcStage, and moves to the next stage once its duration
 * has passed. ChangeStage clears the per-stage flags, so every handler starts fresh from its entry
 * frame. StartQte starts both sequences, and OverHit invokes OnQteFinish once at the end.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Plugins.MobaEditor.Scripts.Scene
{
	public class PlayerFallQteController : MonoBehaviour
	{
		/// <summary>
		/// Current player stage. Stage handlers dispatch on it, and in the editor Start re-enters
		/// whatever stage the inspector holds.
		/// </summary>
		[Header("Qte当前阶段：")]
		public PlayerFallStageType PlayerFallStageType;
		[Header("Npc当前阶段：")]
		public NpcFallStageType NpcFallStageType;

		/// <summary>
		/// All durations are in seconds, measured against Time.time from stage entry. A stage's
		/// prepare time and whole time share one timestamp, so a WholeTime shorter than its
		/// PrepareTime leaves the stage before the dodge or damage is applied.
		/// </summary>
		[Header("Qte阶段持续时间：")]
		public float BeginFallTime = 3.0f;
		public float BeginCameraFlyTime = 3.0f;
		public float FirstQtePrepareTime = 1.0f;
		public float FirstQteWholeTime = 3.0f;
		public float MiddleFallTime = 3.0f;
		public float SecondQtePrepareTime = 1.0f;
		public float SecondQteWholeTime = 3.0f;
		public float EndFallTime = 3.0f;
		public float OverHitPrepareTime = 1.0f;
		public float OverHitWholeTime = 3.0f;

		/// <summary>
		/// Measured on the NPC's own clock, independent of the player stages.
		/// </summary>
		[Header("Npc阶段持续时间：")]
		public float NpcBeginFallTime = 3.0f;
		public float NpcQtePrepareTime = 1.0f;

		[Header("Qte所需组件：")]
		public Animator PlayerAnimator;
		public Animator FirstHitObjectAnimator;
		public Animator SecondHitObjectAnimator;
		public Animator ThirdHitObjectAnimator;
		public Renderer ThirdHitObjectRenderer;
		public GameObject TipsGo;
		public GameObject LeftSliderGo;
		public Slider LeftSlider;
		public GameObject RightSliderGo;
		public Slider RightSlider;
		public Image HpImage;
		public Text HpText;
		public Transform VirtualCameraTrans;
		public GameObject RedEffectUI;
		public AudioSource PlayerDamageAudio;
		public AudioSource PlayerDodgeAudio;
		public AudioSource PackageImpactAudio;
		public GameObject HitEffectGo;
		public GameObject BlackUIGo;

		[Header("Npc所需组件：")]
		public Animator NpcAnimator;
		public Animator NpcHitObjectAnimator;
		public GameObject HitNpcEffectGo;

		/// <summary>
		/// Qte完成回调
		/// </summary>
		public Action OnQteFinish;

		/// <summary>
		/// Guards OnQteFinish so it fires once; ChangeStage does not reset it.
		/// </summary>
		private bool _isFinish;
		/// <summary>
		/// Set by ChangeStage so each handler can run its one-time setup (animator "Begin" trigger,
		/// renderer enable) on the first frame of a stage.
		/// </summary>
		private bool _isFirstEnterStage;
		private bool _isShowSlider;
		/// <summary>
		/// Time.time at the last ChangeStage; CheckTime measures against it.
		/// </summary>
		private float _timestamp;
		/// <summary>
		/// Pointer position at press; it stays set across frames until the release frame computes
		/// _direction from it.
		/// </summary>
		private Vector3 _startPos;
		private Vector3 _direction;
		private bool _isQteSuccess;
		/// <summary>
		/// 0 before the stage is evaluated, 1 for a dodge, 2 for a hit; it is written straight into
		/// the animators' QteStage integers.
		/// </summary>
		private int _qteStage;
		/// <summary>
		/// Limits damage to once per stage; it also blocks further swipe checks once a miss has
		/// been applied.
		/// </summary>
		private bool _isSubHp;
		private bool _isPlayedAudio;
		private bool _isPrepareImpact;

		/// <summary>
		/// A separate timestamp lets the NPC sequence advance independently of the player stages.
		/// </summary>
		private float _npcTimestamp;
		private bool _isFirstEnterNpcStage;
		private bool _isHit;

		/// <summary>
		/// 有此接口, 才会有跌落的表现(仅供跌落中的复用)
		/// </summary>
		public void StartQte()
		{
			// Both clocks restart here, so the player and NPC sequences begin on the same frame.
			ChangeStage( PlayerFallStageType.BeginFall );
			ChangeNpcStage( NpcFallStageType.BeginFall );
		}

		private void Start()
		{
			// Outside the editor, nothing runs until StartQte is called, because the default stage
			// matches no handler case.
			if( Application.isEditor )
			{
				ChangeStage( PlayerFallStageType );
			}
			// The third hit object stays invisible until OverHit enables its renderer.
			ThirdHitObjectRenderer.enabled = false;
			RedEffectUI.SetActive( false );
			// The camera rise starts in Start, not in StartQte.
			VirtualCameraTrans.DOLocalMoveY( 4.5f, BeginCameraFlyTime );
		}

		private void Update()
		{
			UpdateQte();
			UpdateNpc();
		}

		private void UpdateQte()
		{
			switch( PlayerFallStageType )
			{
				case PlayerFallStageType.BeginFall:
					UpdateBeginFall();
					break;
				case PlayerFallStageType.FirstQte:
					UpdateFirstQte();
					break;
				case PlayerFallStageType.MiddleFall:
					UpdateMiddleFall();
					break;
				case PlayerFallStageType.SecondQte:
					UpdateSecondQte();
					break;
				case PlayerFallStageType.EndFall:
					UpdateEndFall();
					break;
				case PlayerFallStageType.OverHit:
					UpdateOverHit();
					break;
				default:
					break;
			}
		}

		private void UpdateNpc()
		{
			switch( NpcFallStageType )
			{
				case NpcFallStageType.BeginFall:
					UpdateNpcBeginFall();
					break;
				case NpcFallStageType.Qte:
					UpdateNpcQte();
					break;
				default:
					break;
			}
		}

		private void UpdateNpcBeginFall()
		{
			// Once NpcBeginFallTime has elapsed, the NPC moves into its Qte stage and the clock
			// restarts.
			if( CheckNpcTime( NpcBeginFallTime ) )
			{
				ChangeNpcStage( NpcFallStageType.Qte );
			}
		}

		private void UpdateNpcQte()
		{
			if( _isFirstEnterNpcStage )
			{
				_isFirstEnterNpcStage = false;
				// Runs once on stage entry; the hit itself waits for NpcQtePrepareTime.
				NpcHitObjectAnimator.SetTrigger( "Begin" );
			}
			if( CheckNpcTime( NpcQtePrepareTime ) )
			{
				// The stage integer is set on every frame after the prepare time, while "Hit" is set
				// and the effect restarts only once per stage because of _isHit.
				NpcHitObjectAnimator.SetInteger( "QteStage1", 2 );
				if( !_isHit )
				{
					_isHit = true;
					NpcAnimator.SetTrigger( "Hit" );
					HitNpcEffectGo.SetActive( false );
					HitNpcEffectGo.SetActive( true );
				}
			}
		}

		private void UpdateBeginFall()
		{
			if( CheckTime( BeginFallTime ) )
			{
				ChangeStage( PlayerFallStageType.FirstQte );
			}
		}

		private void UpdateFirstQte()
		{
			if( _isFirstEnterStage )
			{
				_isFirstEnterStage = false;
				FirstHitObjectAnimator.SetTrigger( "Begin" );
			}
			// The slider appears 0.5 s into the stage and fills for FirstQtePrepareTime. With a
			// prepare time of 1.0, it runs from 0.5 s to 1.5 s, while the outcome lands at 0.9 s
			// (dodge) or 1.0 s (hit).
			if( !_isShowSlider && CheckTime( 0.5f ) )
			{
				_isShowSlider = true;
				ShowRightSlider( FirstQtePrepareTime );
			}
			if( !_isQteSuccess && !_isSubHp )
			{
				// Once a swipe succeeds the result sticks; a later wrong swipe can't undo it. Once a
				// miss has cost health, a later swipe can't turn it into a dodge either.
				_isQteSuccess = CheckPlayerOperation( false );
			}
			// Recomputed every frame, so an unanswered QTE reads as 2. The value takes effect only
			// once the time check below passes.
			if( _isQteSuccess )
			{
				_qteStage = 1;
				TipsGo.SetActive( false );
				RightSliderGo.SetActive( false );
			}
			else
			{
				_qteStage = 2;
			}
			// A dodge applies at 90% of the prepare time and a hit at 100%. With a prepare time of
			// 1.0, a swipe at 0.95 s still counts and shows the dodge immediately; after 1.0 s,
			// damage is applied and input stops being checked.
			if( ( _qteStage == 1 && CheckTime( FirstQtePrepareTime * 0.9f ) ) || ( _qteStage == 2 && CheckTime( FirstQtePrepareTime ) ) )
			{
				FirstHitObjectAnimator.SetInteger( "QteStage1", _qteStage );
				PlayerAnimator.SetInteger( "QteStage1", _qteStage );
				if( !_isPlayedAudio && _qteStage == 1 )
				{
					_isPlayedAudio = true;
					PlayerDodgeAudio.Play();
				}
				if( !_isSubHp && _qteStage == 2 )
				{
					_isSubHp = true;
					// Fill and text drop together: 0.2 of the bar and 20 points, e.g. 1.0 and
					// "100" become 0.8 and "80". int.Parse throws if HpText is not an integer
					// string.
					HpImage.fillAmount = HpImage.fillAmount - 0.2f;
					int hp = int.Parse( HpText.text );
					HpText.text = ( hp - 20 ).ToString();
					Vibrate();
					RedEffectUI.SetActive( true );
					PlayerDamageAudio.Play();
					// Deactivating before reactivating restarts the effect even when it is already
					// active.
					HitEffectGo.SetActive( false );
					HitEffectGo.SetActive( true );
				}
			}
			// The stage ends on its whole time whatever the outcome, and the hit object and red
			// overlay are hidden.
			if( CheckTime( FirstQteWholeTime ) )
			{
				ChangeStage( PlayerFallStageType.MiddleFall );
				FirstHitObjectAnimator.gameObject.SetActive( false );
				RedEffectUI.SetActive( false );
			}
		}

		private void UpdateMiddleFall()
		{
			if( CheckTime( MiddleFallTime ) )
			{
				ChangeStage( PlayerFallStageType.SecondQte );
			}
		}

		/// <summary>
		/// Mirrors UpdateFirstQte, but expects a leftward swipe, uses the left slider and drives
		/// the QteStage2 animator parameter.
		/// </summary>
		private void UpdateSecondQte()
		{
			if( _isFirstEnterStage )
			{
				_isFirstEnterStage = false;
				SecondHitObjectAnimator.SetTrigger( "Begin" );
			}
			if( !_isShowSlider && CheckTime( 0.5f ) )
			{
				_isShowSlider = true;
				ShowLeftSlider( SecondQtePrepareTime );
			}
			if( !_isQteSuccess && !_isSubHp )
			{
				_isQteSuccess = CheckPlayerOperation( true );
			}
			if( _isQteSuccess )
			{
				_qteStage = 1;
				TipsGo.SetActive( false );
				LeftSliderGo.SetActive( false );
			}
			else
			{
				_qteStage = 2;
			}
			if( ( _qteStage == 1 && CheckTime( SecondQtePrepareTime * 0.9f ) ) || ( _qteStage == 2 && CheckTime( SecondQtePrepareTime ) ) )
			{
				SecondHitObjectAnimator.SetInteger( "QteStage2", _qteStage );
				PlayerAnimator.SetInteger( "QteStage2", _qteStage );
				if( !_isPlayedAudio && _qteStage == 1 )
				{
					_isPlayedAudio = true;
					PlayerDodgeAudio.Play();
				}
				if( !_isSubHp && _qteStage == 2 )
				{
					_isSubHp = true;
					HpImage.fillAmount = HpImage.fillAmount - 0.2f;
					int hp = int.Parse( HpText.text );
					HpText.text = ( hp - 20 ).ToString();
					Vibrate();
					RedEffectUI.SetActive( true );
					PlayerDamageAudio.Play();
					HitEffectGo.SetActive( false );
					HitEffectGo.SetActive( true );
				}
			}
			if( CheckTime( SecondQteWholeTime ) )
			{
				ChangeStage( PlayerFallStageType.EndFall );
				SecondHitObjectAnimator.gameObject.SetActive( false );
				RedEffectUI.SetActive( false );
			}
		}

		private void UpdateEndFall()
		{
			// When EndFallTime has elapsed, the last player stage, OverHit, begins.
			if( CheckTime( EndFallTime ) )
			{
				ChangeStage( PlayerFallStageType.OverHit );
			}
		}

		/// <summary>
		/// The final hit takes no input, so its damage is always applied.
		/// </summary>
		private void UpdateOverHit()
		{
			if( _isFirstEnterStage )
			{
				_isFirstEnterStage = false;
				ThirdHitObjectRenderer.enabled = true;
				ThirdHitObjectAnimator.SetTrigger( "Begin" );
			}
			// The player braces at 70% of the prepare time, e.g. 0.7 s for a prepare time of 1.0,
			// ahead of the impact at the full prepare time.
			if( CheckTime( OverHitPrepareTime * 0.7f ) && !_isPrepareImpact )
			{
				_isPrepareImpact = true;
				PlayerAnimator.SetTrigger( "PrepareImpact" );
			}
			if( CheckTime( OverHitPrepareTime ) )
			{
				if( !_isSubHp )
				{
					_isSubHp = true;
					ThirdHitObjectAnimator.SetTrigger( "ImpactHited" );
					PlayerAnimator.SetTrigger( "ImpactHited" );
					HpImage.fillAmount = HpImage.fillAmount - 0.2f;
					int hp = int.Parse( HpText.text );
					HpText.text = ( hp - 20 ).ToString();
					Vibrate();
					RedEffectUI.SetActive( true );
					// The camera pushes in over 0.3 s, and the black UI appears only when that
					// tween completes.
					VirtualCameraTrans.DOLocalMove( new Vector3( 0.0f, 1.0f, -0.2f ), 0.3f ).OnComplete( () =>
					{
						BlackUIGo.SetActive( true );
					} );
					PlayerDamageAudio.Play();
					PackageImpactAudio.Play();
					HitEffectGo.SetActive( false );
					HitEffectGo.SetActive( true );
				}
			}
			// After finishing, the stage stays OverHit and this handler keeps running each frame,
			// but _isFinish stops any repeat.
			if( CheckTime( OverHitWholeTime ) && !_isFinish )
			{
				_isFinish = true;
				OnQteFinish?.Invoke();
				// Passing true includes inactive children, so every child AudioSource is stopped.
				AudioSource[] audioSources = GetComponentsInChildren<AudioSource>( true );
				foreach( AudioSource audioSource in audioSources )
				{
					audioSource.Stop();
				}
			}
		}

		/// <summary>
		/// Resets every per-stage flag and restarts the stage clock; the handlers depend on this
		/// reset to replay their one-time steps.
		/// </summary>
		private void ChangeStage( PlayerFallStageType playerFallStageType )
		{
			PlayerFallStageType = playerFallStageType;
			_isFirstEnterStage = true;
			_isShowSlider = false;
			_timestamp = Time.time;
			_isQteSuccess = false;
			_qteStage = 0;
			_isPlayedAudio = false;
			_isPrepareImpact = false;
			_isSubHp = false;
		}

		/// <summary>
		/// Once true in a stage, it stays true on every later frame until the next ChangeStage.
		/// </summary>
		private bool CheckTime( float timeLength )
		{
			if( Time.time - _timestamp >= timeLength )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Restarts the NPC clock and re-arms the one-time entry trigger and the hit.
		/// </summary>
		private void ChangeNpcStage( NpcFallStageType npcFallStageType )
		{
			NpcFallStageType = npcFallStageType;
			_npcTimestamp = Time.time;
			_isFirstEnterNpcStage = true;
			_isHit = false;
		}

		private bool CheckNpcTime( float timeLength )
		{
			if( Time.time - _npcTimestamp >= timeLength )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tweens the slider from 0 to 1 over the given time, then hides it and the tips. A
		/// successful swipe hides them earlier, while the tween keeps running.
		/// </summary>
		private void ShowLeftSlider( float time )
		{
			TipsGo.SetActive( true );
			LeftSliderGo.SetActive( true );
			LeftSlider.value = 0.0f;
			DOTween.To( () =>
			{
				return LeftSlider.value;
			},
			x =>
			{
				LeftSlider.value = x;
			}, 1.0f, time ).OnComplete( () =>
			{
				LeftSliderGo.SetActive( false );
				TipsGo.SetActive( false );
			} );
		}

		private void ShowRightSlider( float time )
		{
			TipsGo.SetActive( true );
			RightSliderGo.SetActive( true );
			RightSlider.value = 0.0f;
			DOTween.To( () =>
			{
				return RightSlider.value;
			},
			x =>
			{
				RightSlider.value = x;
			}, 1.0f, time ).OnComplete( () =>
			{
				TipsGo.SetActive( false );
				RightSliderGo.SetActive( false );
			} );
		}

		/// <summary>
		/// Reads mouse button 0 across frames: the press stores _startPos, and only the release
		/// frame can return true, when horizontal movement dominates and points the right way. For
		/// example, a press at (100,200) and release at (40,210) give a direction of about
		/// (-0.99,0.16), a left swipe.
		/// </summary>
		private bool CheckPlayerOperation( bool isLeft )
		{
			if( Input.GetMouseButtonDown( 0 ) )
			{
				_startPos = Input.mousePosition;
			}
			if( Input.GetMouseButtonUp( 0 ) )
			{
				_direction = Input.mousePosition - _startPos;
				_direction.Normalize();
				if( Mathf.Abs( _direction.x ) > Mathf.Abs( _direction.y ) )
				{
					if( isLeft )
					{
						if( _direction.x < 0.0f )
						{
							return true;
						}
					}
					else
					{
						if( _direction.x > 0.0f )
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private void Vibrate()
		{
			Handheld.Vibrate();
		}
	}
}
