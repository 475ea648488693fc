/*
 * Polls base layer 0, yielding between checks, until the named state becomes current, then until
 * that state is left or its normalizedTime reaches 1, and only then invokes onComplete.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.AI.Extensions
{
  public static class AnimatorExtensions
  {
    public static async Task WaitForAnimationCompleteAsync(this Animator animator, string animationName,
                                                           Action onComplete)
    {
      // Ждем начало анимации
      while (!animator.GetCurrentAnimatorStateInfo(0).IsName(animationName))
      {
        await Task.Yield();
      }

      // Ждем конец анимации
      while (animator.GetCurrentAnimatorStateInfo(0).IsName(animationName) &&
             animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
      {
        await Task.Yield();
      }

      // If the state is never entered, the first loop never ends, and onComplete is never called.
      onComplete?.Invoke();
    }
  }
}
