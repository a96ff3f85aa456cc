/*
 * Looks up an animation clip by exact name among the clips referenced by an animator's runtime
 * controller. It returns the first match, or null when the animator, controller, name or clip list
 * is missing or when nothing matches.
 */
using UnityEngine;
namespace Plugins.MobaEditor.Scripts.BasicExtension
{
    public static class AnimatorExt
    {
        public static AnimationClip GetAnimationClipByClipName(this Animator animator, string clipName)
        {
            if (animator == null || animator.runtimeAnimatorController == null || string.IsNullOrEmpty(clipName))
            {
                return null;
            }

            var animClips = animator.runtimeAnimatorController.animationClips;
            if (animClips == null || animClips.Length <= 0)
            {
                return null;
            }

            for (var i = 0; i < animClips.Length; i++)
            {
                var clip = animClips[i];
                if (clip != null && clip.name == clipName)
                {
                    return clip;
                }
            }

            return null;
        }
    }
}
