/*
 * Drives an Animator's inverse kinematics toward scene targets: look-at, both hands and both elbow
 * hints. In edit mode Update only refreshes the Animator reference, while OnAnimatorIK acts only
 * in play mode. Each goal gets its configured weights and target pose when its target is set and
 * m_IsActive is true; otherwise its weights are set to zero. Clearing a target or the flag
 * therefore releases that limb back to the animation on the next IK pass.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent (typeof(Animator))]
public class IKHandling: MonoBehaviour {

	public Animator m_Animator;

	public bool m_IsActive;

	[Header("看的目标")] public Transform m_LookTarget;
	/// <summary>
	/// These look-at values are passed in order as the overall, body, head, eyes and clamp weights
	/// of SetLookAtWeight.
	/// </summary>
	[Range(0,1)]public float m_LookAtWeight = 1;
	[Range(0,1)]public float m_LookAtBodyWeight = 1;
	[Range(0,1)]public float m_LookAtHeadWeight = 1;
	[Range(0,1)]public float m_LookAtEyesWeight;
	[Range(0,1)] public float m_LookAtClampWeight = 0.3f;

	[Header("右手的目标")]public Transform m_RightHandTarget;
	[Header("右手肘的目标")] public Transform m_RightElbowTarget;

	/// <summary>
	/// Each hand weight drives both the position and the rotation of its goal; elbow weights affect
	/// only the hint position.
	/// </summary>
	[Range(0,1)]public float m_RightHandWeight = 1;
	[Range(0,1)] public float m_RightElbowWeight = 1;

	[Header("左手的目标")]public Transform m_LeftHandTarget;
	[Header("左手肘的目标")] public Transform m_LeftElbowTarget;

	[Range(0,1)] public float m_LeftHandWeight = 1;
	[Range(0,1)] public float m_LeftElbowWeight = 1;

	void Update()
	{
		// Outside play mode the reference is fetched again every frame; in play mode m_Animator
		// must already be assigned, because nothing here fills it.
		if (!Application.isPlaying)
		{
			m_Animator = transform.GetComponent<Animator>();
		}
	}
	
	//播放动作时触发IK行为 
	void OnAnimatorIK(int layerIndex){

		if (!Application.isPlaying){
			return;
		}
		
        if (!this.isActiveAndEnabled){
            // 被禁用了并且在编辑器模式，此时调用计算会存在异常错误
            return;
        }
 
		if (m_LookTarget != null && this.m_IsActive) {
			m_Animator.SetLookAtWeight(m_LookAtWeight, m_LookAtBodyWeight, m_LookAtHeadWeight, m_LookAtEyesWeight, m_LookAtClampWeight);
			m_Animator.SetLookAtPosition (m_LookTarget.position);
		} else {
			m_Animator.SetLookAtWeight (0);
		}

		if (m_RightHandTarget != null && this.m_IsActive) {
			m_Animator.SetIKPositionWeight (AvatarIKGoal.RightHand, m_RightHandWeight);
			m_Animator.SetIKRotationWeight (AvatarIKGoal.RightHand, m_RightHandWeight);
			m_Animator.SetIKPosition (AvatarIKGoal.RightHand, m_RightHandTarget.position);
			m_Animator.SetIKRotation (AvatarIKGoal.RightHand, m_RightHandTarget.rotation);
		} else {
			m_Animator.SetIKPositionWeight (AvatarIKGoal.RightHand, 0);
			m_Animator.SetIKRotationWeight (AvatarIKGoal.RightHand, 0);
		}

		// The elbow hint does not depend on the hand goal: it applies whenever its own target is
		// set, even if the hand target is null.
		if (m_RightElbowTarget != null&& this.m_IsActive) {
			m_Animator.SetIKHintPositionWeight (AvatarIKHint.RightElbow, m_RightElbowWeight);
			m_Animator.SetIKHintPosition (AvatarIKHint.RightElbow, m_RightElbowTarget.position);
		} else {
			m_Animator.SetIKHintPositionWeight (AvatarIKHint.RightElbow, 0);
		}

		if (m_LeftHandTarget != null && this.m_IsActive) {
			m_Animator.SetIKPositionWeight (AvatarIKGoal.LeftHand, m_LeftHandWeight);
			m_Animator.SetIKRotationWeight (AvatarIKGoal.LeftHand, m_LeftHandWeight);
			m_Animator.SetIKPosition (AvatarIKGoal.LeftHand, m_LeftHandTarget.position);
			m_Animator.SetIKRotation (AvatarIKGoal.LeftHand, m_LeftHandTarget.rotation);
		} else {
			m_Animator.SetIKPositionWeight (AvatarIKGoal.LeftHand, 0);
			m_Animator.SetIKRotationWeight (AvatarIKGoal.LeftHand, 0);
		}

		if (m_LeftElbowTarget != null && this.m_IsActive) {
			m_Animator.SetIKHintPositionWeight (AvatarIKHint.LeftElbow, m_LeftElbowWeight);
			m_Animator.SetIKHintPosition (AvatarIKHint.LeftElbow, m_LeftElbowTarget.position);
		} else {
			m_Animator.SetIKHintPositionWeight (AvatarIKHint.LeftElbow, 0);
		}
	}
}
