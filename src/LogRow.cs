/*
 * One row of a message log, with text, an optional right icon, and a delete button shown on hover.
 * SetData fills the visible parts at once, then looks the message up on the model thread to learn
 * its type and whether it may be deleted. Those two values gate the delete button and shape the
 * confirmation dialog. Confirming deletes on the model thread, shrinks the row and reloads the
 * message window; deleting all messages of a type also has the message list animate the other rows
 * of that type.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LogRow : BasicButton {

    private TextWrapper eventText;
	private ImageWrapper rightIcon;

	public FlatImageButton delete;

	/// <summary>
	/// Written by SetData. type and deletable are set inside a model-thread callback, so they only
	/// hold the new message's values once that callback has run.
	/// </summary>
	private int mUID;
	private string type;
    private bool deletable;

    /// <summary>
    /// Stops AnimateDelete from starting a second shrink while one is running.
    /// </summary>
    private bool animating;

    /// <summary>
    /// Sorted by order. Equals compares uid, order, isNew and interactable only, while GetHashCode
    /// also mixes in text, icon and isCurrent.
    /// </summary>
    public class Data : IComparable<Data>, IEquatable<Data> {
        public int messageUID;
        public int uid;
        public int order;
        public string text;
        public bool isNew;
        public bool interactable;
		public string icon;
        public bool isCurrent;

        private Data () { // empty constructor
        }

		/// <summary>
		/// uid stays 0 when no ObjectData is passed. messageUID is the key SetData uses to find the
		/// message in the log.
		/// </summary>
		public Data(string text, int messageUID, bool interactable = false, ObjectData o = null, int order = 0, string icon = null, bool isNew = false) {
            this.text = text;

            if (o != null)
            {
                this.uid = o.uid;
            }

            this.order = order;
            this.interactable = interactable;
            this.isNew = isNew;
			this.icon = icon;
			this.messageUID = messageUID;
        }

        public ObjectData GetObjectData(Model m)
        {
            return m.GetObjectByUID(this.uid);
        }

        public int CompareTo(Data other)
        {
            if (this.order > other.order)
            {
                return 1;
            }
            else if (this.order < other.order)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        public bool Equals(Data other)
        {
            if (other == null)
            {
                return false;
            }

            // Rows that differ only in text, icon or isCurrent count as equal.
            return (this.uid == other.uid) && (this.order == other.order) && (this.isNew == other.isNew) && (this.interactable == other.interactable);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            hash = hash * 23 + uid;
            hash = hash * 23 + order;
            // text must be non-null here, since GetHashCode is called on it directly.
            hash = hash * 23 + text.GetHashCode();
            hash = hash * 23 + isNew.GetHashCode();
            hash = hash * 23 + interactable.GetHashCode();
            hash = hash * 23 + (icon != null ? icon.GetHashCode() : 0);
            hash = hash * 23 + isCurrent.GetHashCode();
            
            return hash;
        }
    }

    public override void CreateUI()
    {
        base.CreateUI();

        Anchor(UIAnchor.TopCenter);
        Pivot (UIAnchor.BottomCenter);
        Height(58);

        OpenStyle (StyleSheet.FoodChart)
			.Add (out eventText)
			.Alignment (TextAlignmentOptions.MidlineLeft)
			.Margin (30, 30+36, 0, 0)
			.Anchor (UIAnchor.TopLeft)
				.Finish ()
			.CloseStyle ()
			.Add (out rightIcon)
				.Image ("side_objective")
				.Anchor (0.79f, 0.9f, 0.33f, 0.66f)
				.Finish ()
			.OpenStyle (StyleSheet.MessageDeleteButton)
			.Add (out delete)
				.Image ("exit", 0.4f)
				.OnClick (Delete)
				.Anchor (0f, 0f, 1f, 1f)
				.Height (25)
				.Width (25)
				.Finish ()
			.CloseStyle ();

	    // Hovering shows the delete button only if the message is deletable; leaving always hides
	    // it.
	    OnHoverOver (ShowDeleteButton);
	    OnHoverOut (HideDeleteButton);
    }

    public override void Style()
    {
        base.Style();
    }

    public void SetData(LogRow.Data d)
    {
        eventText.Text(d.text);

		if (d.icon != null) {
			rightIcon.Image (d.icon);
			rightIcon.gameObject.SetActive (true);
		} else {
			rightIcon.gameObject.SetActive (false);
		}

        interactable = d.interactable;
		mUID = d.messageUID;

		// The lookup is queued, not immediate. On a reused row, the previous message's type and
		// deletable stay in effect until it runs.
		ModelThread.Do (() => {
			MessageData m = ModelThread.model.playerData.logManager.GetMessage (mUID);

			if(m != null) {
				type = m.GetMessageType ();
			    deletable = m.IsTidyable ();
            } else {
				type = null;
				deletable = false;
            }
		});
    }
    
	public void PostDismiss () {
	}

    /** DELETION **/
    private void Delete() {
        // For a message that is not deletable, a click only hides the button.
        if (!deletable) {
	        HideDeleteButton();
            return;
        }

	    // All three styles stay open while the dialog is built and are closed after Finish.
	    OpenStyle(StyleSheet.Global);
	    OpenStyle(StyleSheet.MainMenu);
	    OpenStyle(StyleSheet.ConfirmationDialog);

	    SingletonPrefab<Backbone>.instance.gameUI.Add(out SingletonPrefab<Backbone>.instance.gameUI.dialog)
		    .Title(SS.Get("confirmDelete"))
		    .Text(SS.Get("confirmDeleteText"))
		    .ButtonSizeFromHere(0, 55)
		    .FlatTextButton(SS.Get("cancel"))
		    .FlatTextButton(SS.Get("delete"), () => {
			    DoDelete (false, type);
		    }, true)
		    .WidthAndHeight(535, 320);

	    // A "delete all of this type" button is added only when the message has a type.
	    if (type != null) {
		    SingletonPrefab<Backbone>.instance.gameUI.dialog.ButtonSizeFromHere(addWidth: 190)
			    .FlatTextButton(SS.Get("deleteAllMessagesOfType", SS.Get (type)), () => {
				    DoDelete (true, type);
			    }, false);
	    }

	    SingletonPrefab<Backbone>.instance.gameUI.dialog.Finish();

	    CloseStyle();
	    CloseStyle();
	    CloseStyle();

	    UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.gameUI.dialog.gameObject);
    }

	// Actual deletion
	private void DoDelete (bool deleteAllOfType, string cachedType) {
		ModelThread.Do (() => {
			if (deleteAllOfType && cachedType != null) {
				ModelThread.model.playerData.logManager.DeleteMessagesOfType (cachedType);
			} else {
				ModelThread.model.playerData.logManager.DeleteMessage (mUID);
			}
		});

		// This row always shrinks and then reloads the message window; for a delete-all, other
		// rows of the type are animated through the message list.
		AnimateDelete (true);

		if (deleteAllOfType && cachedType != null) {
			SingletonPrefab<Backbone>.instance.gameUI.messageWindow.messageList.AnimateDeleteAllMessagesOfType (type);
		}
	}

	public void AnimateDelete(bool refresh) {
		if(!animating) {
            animating = true;

			// The scale tweens to zero over 0.3s when refreshing and 0.35s otherwise. Scale is
			// then restored to one so the row can be reused.
			Go.to (this.rectTransform, 0.3f + (refresh ? 0 : 0.05f), new GoTweenConfig ()
				.scale (0, false)
				.setEaseType (GoEaseType.QuadIn)
			).setOnCompleteHandler ((t) => {
				this.rectTransform.localScale = Vector3.one;

				if (refresh) {
					SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload ();
				}

                animating = false;
			});
		}
	}

	/**
	 * Called when this row is about to be removed from DOM, and the row is of the given type
	 * Does an animation on this row
	 */
	internal void AnimateDeleteIfType (string type) {
		// String equality compares by value, so a null type matches a null argument.
		if (this.type == type) {
			AnimateDelete (false);
		}
	}

	/**
	 * Handle Delete button
	 */
	private void HideDeleteButton() {
        delete.gameObject.SetActive(false);
	}

	private void ShowDeleteButton() {
        if (deletable) {
            delete.gameObject.SetActive(true);
	    }
    }

	/** --------------- **/
	/** EVENT HANDLERS **/
	/** --------------- **/
	private void OpenObjectWindow(ObjectData obj) {
		SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(obj);
	}
}
