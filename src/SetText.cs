/*
 * Collects text assignments for several TextWrappers through chained Add calls and applies them
 * all in one render-thread job.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SetText
{
  private List<SetText.Data> pairs = new List<SetText.Data>();

  public SetText()
  {
  }

  public static SetText Get() => new SetText();

  public SetText Add(TextWrapper textWrapper, string text)
  {
    this.pairs.Add(new SetText.Data(textWrapper, text, null));
    return this;
  }

  public SetText Add(TextWrapper textWrapper, string text, bool setActiveState)
  {
    this.pairs.Add(new SetText.Data(textWrapper, text, setActiveState));
    return this;
  }

  /// <summary>
  /// Each shown entry after the first fades in over 0.1 s with a delay that grows by delayAdd; with
  /// 0.2, the second shown text starts at 0.2 s and the third at 0.4 s. An entry whose
  /// setActiveState is false gets no text, is deactivated and does not add to the delay. A null
  /// state leaves the active state untouched.
  /// </summary>
  public void DoOnRenderThread(float delayAdd = 0.0f)
  {
    float delay = 0.0f;
    RenderThread.Do(() =>
    {
      foreach (SetText.Data pair in this.pairs)
      {
        if (!pair.setActiveState.HasValue || pair.setActiveState.Value)
        {
          pair.textWrapper.Text(pair.text);
          if (delay > 0.0f)
            UITransitions.FadeIn(pair.textWrapper.gameObject, 0.1f, delay: delay);
          delay += delayAdd;
        }
        if (pair.setActiveState.HasValue)
          pair.textWrapper.gameObject.SetActive(pair.setActiveState.Value);
      }
    });
  }

  public class Data
  {
    public TextWrapper textWrapper;
    public string text;
    public bool? setActiveState;

    public Data(TextWrapper textWrapper, string text, bool? setActiveState)
    {
      this.textWrapper = textWrapper;
      this.text = text;
      this.setActiveState = setActiveState;
    }
  }
}
