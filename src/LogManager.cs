/*
 * Keeps the player's message log and turns game events into messages: starvation, death, growth
 * and staff level-ups. Every message passes through LogMessage. LogMessage may force a pause, then
 * initialises the message with the model and the shared level-up set, appends it, and schedules
 * the message window and new-message counter to refresh on the render thread. levelUpMessages
 * records staff uids that already have a level-up message, so each staff member gets only one
 * until that message is deleted.
 */
using System;
using System.Collections.Generic;

public class LogManager
{
	public static string SetNumberOfNewMessagesId = "SetNumberOfNewMessagesId";

    public List<MessageData> messages = new List<MessageData>();

	private Model m;

    /// <summary>
    /// Shared with every MessageData through Init. Entries are removed when a level-up message is
    /// deleted, so that staff member can receive a new one.
    /// </summary>
    private HashSet<int> levelUpMessages = new HashSet<int>();

	public LogManager() {
        
    }

	/// <summary>
	/// Initialises messages already in the list when Init runs; messages logged later are
	/// initialised in LogMessage instead.
	/// </summary>
	public void Init(Model m)
    {
        this.m = m;
        m.dateAndTimeData.OnNewDay += OnNewDay;
        m.dateAndTimeData.OnPreDaySummary += OnPreDaySummary;

        foreach(MessageData data in this.messages)
        {
            data.Init(m, levelUpMessages);
        }
    }

	public List<MessageData> GetMessages()
	{
		return messages;
	}

    private void OnPreDaySummary()
    {
    }

    internal bool IsMessageExists(int lastSelected)
    {
        foreach(MessageData data in messages)
        {
            if(data.uid == lastSelected)
            {
                return true;
            }
        }
        return false;
    }

    private void OnNewDay()
    {
    }

    internal MessageData GetMessage(int messageUID)
    {
        foreach(MessageData data in messages)
        {
            if(data.uid == messageUID)
            {
                return data;
            }
        }
        return null;
    }

    internal void LogMessage(MessageData mData)
    {
        if (mData.forcePause)
        {
            m.dateAndTimeData.AddForcedPausedState(new ForcedPause()
            {
                statementCode = "newMessage",
                image = "message",
                ignoreColorBlock = true,
                message = mData
            });
        }

        mData.Init(m, levelUpMessages);
        messages.Add(mData);

        RenderThread.Do(MessageWindow.UpdateValuesId, () =>
        {
            Backbone.instance.gameUI.messageWindow.Reload();
        });

        RefreshNewMessageCountModel();
    }

    public void RefreshNewMessageCountModel()
    {
		// The count is taken on the calling thread, and only the number is captured, so the render
		// closure never touches the message list.
		int newMessageCount = GetNewMessageCount();

        RenderThread.Do(SetNumberOfNewMessagesId, () =>
        {
			Backbone.instance.gameUI.gameBar.SetNumberOfNewMessages(newMessageCount);
        });
	}

    private int GetNewMessageCount()
    {
		int count = 0;
		foreach (MessageData message in messages)
		{
			if (message.isNew)
			{
				count++;
			}
		}
        return count;
    }

    public void LogNotFedEvent(ObjectData o)
    {
        MessageData message = new MessageData
        {
            id = "notFedEvent",
            inserts = new List<string>
            {
                "*" + o.name,
                o.animal.daysWithoutBeingFed.ToString(),
                "*" + o.GetSpec().id
            },
            isNew = true
        };
        LogMessage(message);
    }

    internal void LogDeath(ObjectData o, string cause)
    {
        int prestige = o.animal.GetAnimalStats().prestige.value;
        // The animal's prestige is taken off the player's base prestige before the message is
        // built. The prestige insert is empty when that value is zero or less.
        m.playerData.resources.basePrestige -= prestige;

        MessageData d = new MessageData
        {
            id = "deathEvent",
            inserts = new List<string>
            {
                "*" + o.name,
                cause,
                "*" + o.GetSpec().id,
                prestige > 0 ? SS.Get("deathEventInsert", prestige) : string.Empty,
                o.GetSpec().id,
                o.hosting.hostObject.name,
                o.hosting.host.ToString(),
            },
            isNew = true
        };
        LogMessage(d);
    }

    public void LogGrowthEvent(ObjectData o, int stageNumber)
    {
		// Lets not log this for immobile objects!
		if (o.immobile != null)
		{
			return;
		}
        MessageData message = new MessageData
        {
            id = "growthEvent",
            inserts = new List<string>
            {
                "*" + o.name,
                o.animal.stage.size.ToString(),
                "*" + o.GetSpec().id,
                (o.animal.GetAnimalStats().eater != null && o.animal.GetAnimalStats().eater.EatsSomething()) 
                        ? SS.Get("growthEvent.optional", o.name, AnimalStats.MaxEatSize(o, AnimalStats.FishEater.sizeRatio)) 
                        : string.Empty
            },
            isNew = true,
            animateGrowth = true
        };
        LogMessage(message);

        // Reaching full size is also recorded as a global save value, on the render thread.
        if(o.animal.IsFullyGrown())
        {
            RenderThread.Do(()=>{
                GlobalSave.instance.AddValue("fully_grown");
            });
        }
    }

    internal void LogEatenBy(ObjectData other, ObjectData eater)
    {
        // Being eaten is logged as a death whose cause text names the eater, so prestige is lost
        // as for any death.
        LogDeath(other, SS.Get("eatenDeath", eater.name));
    }

    internal void StaffLevel(ObjectData o)
    {
        // A staff member that already has a level-up message logged gets no second one.
        if (!levelUpMessages.Contains(o.uid))
        {
            MessageData messageData;
            // levelUpPops lives in the game parameters, so clearing it below affects every later
            // staff member, not just this one.
            if (m.gameParameters.levelUpPops)
            {
                messageData = new MessageData
                {
                    id = "levelUpStaff",
                    levelUp = o.uid,
                    inserts = new List<string>
                    {
                        o.name
                    },
                    forcePause = true
                };
                LogMessage(messageData);
                // Only the first one is a pop up, all others are new messages.
                m.gameParameters.levelUpPops = false;
            }
            else
            {
                messageData = new MessageData
                {
                    id = "levelUpStaff",
                    levelUp = o.uid,
                    inserts = new List<string>
                    {
                        o.name
                    },
                    isNew = true
                };
                LogMessage(messageData);
            }
            
            levelUpMessages.Add(o.uid);

        }
    }

    internal void DeleteMessage(int messageUID)
    {
        for(int i = 0; i < messages.Count; i++)
        {
            if(messages[i].uid == messageUID)
            {
                // Freeing the uid lets that staff member receive a new level-up message.
                levelUpMessages.Remove(messages[i].levelUp);

                messages.RemoveAt(i);
                return;
            }
        }
    }

    internal void DeleteMessagesOfType(string messageTypeToDelete)
    {
        for(int i = 0; i < messages.Count; i++)
        {
            if (messages[i].GetMessageType() == messageTypeToDelete)
            {
                // Remove the level up bookmark, so that the staff object can work normally if
                // the level up message is deleted for staff.
                levelUpMessages.Remove(messages[i].levelUp);
                
                messages.RemoveAt(i);
                // Stepping back re-examines the index the removal just filled. For example,
                // removing at index 2 moves the message from index 3 into index 2.
                i--;
            }
        }
        // The new-message counter is refreshed once, after all removals.
        RefreshNewMessageCountModel();
    }

    /// <summary>
    /// Used in removing staff objects. Removes the level up messages that belong to the given staff object.
    /// </summary>
    /// <param name="staffObject">The staff object whose level up messages are removed</param>
    internal void RemoveLevelUpMessage(ObjectData staffObject)
    {
        for(int i = 0; i < messages.Count; i++)
        {
            // Matching messages are removed, but levelUpMessages is left unchanged and the counter
            // is not refreshed here.
            if(messages[i].levelUp == staffObject.uid)
            {
                messages.RemoveAt(i);
            }
        }
    }
}
