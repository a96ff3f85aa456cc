/*
 * Plays animator clips by name together with an optional effect bound to each clip. GetAnimation,
 * run in Awake, collects the clip names. The indexer attaches a node per name and keeps the
 * EffectBind found beneath it. Play starts the clip and its bind, which Update then refreshes each
 * frame.
 */
using System.Collections.Generic;

using UnityEngine;

namespace UT_Utility
{
	public class EffectPlay : MonoBehaviour
	{
		public Animator animator;
		public Dictionary<string,AnimationClip> animationClips = new Dictionary<string,AnimationClip>();

		private	Dictionary<string,Transform> m_effectNodes = new Dictionary<string,Transform>();
		private	Dictionary<string,CyneTra.EffectBind> m_effectBinds = new Dictionary<string, CyneTra.EffectBind>();
		private CyneTra.EffectBind m_effectBind;
		
		public Transform this[string name]
		{
			get
			{
				// Throws for names not registered by GetAnimation or the setter.
				return m_effectNodes[name];
			}
			set
			{
				if(value == null)
				{
					m_effectBinds.Remove(name);
				}
				else
				{
					var bind = value.GetComponentInChildren<CyneTra.EffectBind>();
					if(bind==null)
					{
						m_effectBinds.Remove(name);
					}
					else
					{
						m_effectBinds[name] = bind;
					}
				}

				m_effectNodes[name] = value;
			}
		}
		
		public void Awake()
		{
			GetAnimation();
		}
		
		void Update()
		{
			if(m_effectBind!=null)
				m_effectBind.Refesh();
		}
		
		public void GetAnimation()
		{
			// m_effectBinds is not cleared here, so binds attached earlier survive a rescan.
			animationClips.Clear();
			m_effectNodes.Clear();
  
			animator = gameObject.GetComponentInChildren<Animator>(true);
			if(animator!=null && animator.runtimeAnimatorController!=null)
			{
				foreach (var item in animator.runtimeAnimatorController.animationClips)
				{						
					var k = item.name;
					
					// A clip used by several states is stored once.
					if(!animationClips.ContainsKey(k))
					{
						animationClips.Add(k,item);
						m_effectNodes.Add(k,null);
					}
				}
			}
		}
		
		public void Play(string name)
		{
			if(animator!=null)
			{
				// Zero transition on layer 0 from normalized time 0 restarts the state at once.
				animator.CrossFade(name,0,0,0);

				// On a miss m_effectBind becomes null, which stops Update refreshing the previous
				// bind.
				if(m_effectBinds.TryGetValue(name,out m_effectBind))
				{
					m_effectBind.Play(transform);
				}
			}
		}
		
		public void Stop(string name)
		{
			if(animator!=null)
			{
			}
		}
	}
}
