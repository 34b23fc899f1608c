/*
 * Typewriter text. Reveal sets the full string and raises maxVisibleCharacters by one every 0.05
 * s, then waits 2.5 s. If FadeOut was called, it then fades out, clears the text, restores alpha
 * and runs the completion callbacks. A new Reveal stops the running one first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RevealTextWrapper : TextWrapper{

private System.Action DoOnComplete;

bool fadeOut;

Coroutine revealRoutine;

public override void CreateUI() {
  base.CreateUI();
}

public override void Style(){
  base.Style();
}

public RevealTextWrapper SetOnComplete(System.Action doOnComplete){
  // Callbacks accumulate and are never removed; they run only at the end of a fade-out.
  this.DoOnComplete += doOnComplete;
  return this;
}

public RevealTextWrapper Reveal(string t){
  if(revealRoutine != null){
    StopCoroutine(revealRoutine);
  }
  revealRoutine = StartCoroutine(RevealOverTime(t));
  return this;
}

IEnumerator RevealOverTime(string t){
  this.text.text = t;
  int counter = 0;
  // Using <= lets the last step show every character, so a 4-letter string takes 5 steps of 0.05
  // s.
  while(counter <= t.Length){
    this.text.maxVisibleCharacters = counter;
    counter++;
    yield return new WaitForSeconds(0.05f);
  }

  yield return new WaitForSeconds(2.5f);
  if(fadeOut){
    UITransitions.FadeOut(this.gameObject, 0.4f,
    () => {
      this.text.text = string.Empty;
      // Alpha is restored so that the next Reveal is visible.
      canvasGroup.alpha = 1;
      if(DoOnComplete != null){
        DoOnComplete();
      }
    }, 0, false);
  }
}

public RevealTextWrapper FadeOut(){
  this.fadeOut = true;
  return this;
}
}
