/*
 * Keeps one pooled TaskBubble per task. Assign and Unassign queue their work on the render thread.
 * UpdateValues hands bubbles to queued tasks at a capped rate per call, shows or hides all bubbles
 * depending on the current tool and top bar, and refreshes a few bubbles in round-robin order. On
 * Unassign, a bubble's task mapping and list entry are dropped at once, while the bubble itself
 * goes back to the pool only when its fade-out ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TaskBubbleManager : UIObject {
    private Dictionary<Tasking.Task, TaskBubble> taskBubbleByTask = new Dictionary<Tasking.Task, TaskBubble>();
    private List<TaskBubble> taskBubbleList = new List<TaskBubble>();
    private ObjectPoolContainer pool;
    Queue<Tasking.Task> tasksToAssign = new Queue<Tasking.Task>();
    private BubblePositioner bubbleParent;
    /// <summary>
    /// Whether bubbles are currently shown; Assign passes it to each new bubble as its visibility.
    /// </summary>
    public bool currentValue;
    private int updateCounter = 0;
    private int updatesPerTick;

    public override void CreateUI() {
        Add(out pool).SetCreateMethod(CreateTaskBubble).Finish();
        bubbleParent = SingletonPrefab<Backbone>.instance.worldUI.bubbleParent;
        // Clamped to between 1 and 10 bubble refreshes per UpdateValues call.
        updatesPerTick = Mathf.Clamp(Parameters.values.bubblesToUpdatePerTick, 1, 10);
    }
    private TaskBubble CreateTaskBubble() {
        // Three styles are pushed for the bubble and popped in reverse order.
        UIKit.OpenStyle(StyleSheet.Global);
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.TaskBubble);
        Add(out TaskBubble bubble).Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        return bubble;
    }
    public override void Style() { }

    public void UpdateValues() {
        // Caps new bubbles per call; a value of zero or less leaves the queue untouched.
        int taskBubblesToAssignThisFrame = Parameters.values.taskBubblesToAssignPerFrame;
        while (tasksToAssign.Count > 0 && taskBubblesToAssignThisFrame > 0) {
            Tasking.Task thisTask = tasksToAssign.Dequeue();
            TaskBubble newBubble = pool.GetInstance<TaskBubble>();
            newBubble.SetInteractable(SingletonPrefab<Backbone>.instance.worldUI.AreBubblesInteractable());
            newBubble.Assign(thisTask, currentValue);
            taskBubbleByTask[thisTask] = newBubble;
            taskBubbleList.Add(newBubble);
            bubbleParent.AssignBubble(newBubble);
            taskBubblesToAssignThisFrame--;
        }

        // Bubbles hide while the place tool holds a spec without an itemBox, or while the top
        // bar's task bubble value is set. Toggle runs only when that state changes.
        if (((SingletonPrefab<Backbone>.instance.control.currentTool == PlaceTool.instance && PlaceTool.instance.currentSpec.itemBox == null)) || SingletonPrefab<Backbone>.instance.gameUI.topRightBar.currentTaskBubbleValue) {
            if (currentValue == true) {
                Toggle(false);
            }
        }
        else {
            if (currentValue == false) {
                Toggle(true);
            }
        }
        try {
            if (taskBubbleList.Count > 0) {
                // Round robin: with 5 bubbles and 3 per call, one call refreshes 0–2, the next
                // refreshes 3–4 before the counter wraps to 0 and the loop stops, then 0–2 again.
                // The bounds checks also cover the list shrinking below the counter after an
                // Unassign.
                for (int i = 0; i<updatesPerTick; i++) {
                    if (updateCounter >= taskBubbleList.Count) {
                        updateCounter = 0;
                        break;
                    }
                    if (updateCounter < 0) {
                        updateCounter = 0;
                    }
                    taskBubbleList[updateCounter].UpdateValues();
                    updateCounter++;
                }
            }
        }
        catch (Exception ex) {
            Debug.LogException(new Exception("Error doing TaskBubbleManager.UpdateValues()", ex));
            // After a failure, the next pass restarts from the first bubble.
            updateCounter = 0;
        }
    }
    internal void Assign(Tasking.Task task) {
        RenderThread.Do(() => {
            tasksToAssign.Enqueue(task);
        });
    }

    internal void Unassign(Tasking.Task task) {
        RenderThread.Do(() => {
            TaskBubble bubble;
            if (taskBubbleByTask.TryGetValue(task, out bubble)) {
                bubble.Unassign();
                bubble.FadeOut(() => {
                    bubbleParent.RemoveBubble(bubble);
                    pool.ReturnToPool(bubble);
                });
                // Removing the entries now stops refreshes and Toggle from touching the bubble
                // while it fades.
                taskBubbleByTask.Remove(task);
                taskBubbleList.Remove(bubble);
            }
            else if (tasksToAssign.Contains(task)) {
                Queue<Tasking.Task> newTaskList = new Queue<Tasking.Task>();
                foreach (Tasking.Task t in tasksToAssign) {
                    if (t != task) {
                        newTaskList.Enqueue(t);
                    }
                }
                tasksToAssign = newTaskList;
            }
            else {
                Debug.LogWarning("Warning: Could not find task bubble for that task on this object. " + task);
            }
        });
    }

    internal void Toggle(bool value) {
        foreach (TaskBubble bubble in taskBubbleByTask.Values) {
            bubble.ShowHide(value);
        }
        currentValue = value;
    }

    internal void SetBubblesInteractable(bool value) {
        foreach (TaskBubble bubble in taskBubbleByTask.Values) {
            bubble.SetInteractable(value);
        }
    }
}
