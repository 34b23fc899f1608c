/*
 * Holds an objective's conditions and decides whether it is complete. Load hands a scenario
 * section to each condition, IsComplete needs every condition to hold, and the insert methods
 * collect values from the conditions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Objective : ISpec
{
    public string id;
    public Condition[] conditions;
    public bool sticks;
    public bool complete;

    public Objective()
    {
    }

    public string GetId()
    {
        return id;
    }

    public void Load(ScenarioSection section)
    {
        if (conditions != null) {
            for (int i = 0; i < conditions.Length; i++) {
                conditions[i].Load(section);
            }
        }
    }

    public bool IsComplete(Model model)
    {
        if (complete) {
            return true;
        }
        if (conditions != null) {
            for (int i = 0; i < conditions.Length; i++) {
                if (!conditions[i].IsComplete(model)) {
                    return false;
                }
            }
        }
        // With sticks set, the first passing check latches complete, so later calls return true
        // even if the conditions stop holding.
        if (sticks) {
            complete = true;
        }
        return true;
    }

    public override string ToString()
    {
        return id;
    }

    internal bool HasInserts(out bool changed)
    {
        changed = false;
        if (conditions != null) {
            for (int i = 0; i < conditions.Length; i++) {
                // Stops at the first condition that reports inserts, so changed covers only the
                // conditions checked up to that point.
                if (conditions[i].HasInserts(ref changed)) {
                    return true;
                }
            }
        }
        return false;
    }

    internal string[] GetInserts(Model model)
    {
        List<string> results = new List<string>();

        // Requires conditions to be non-null; each condition appends its values in array order.
        for (int i = 0; i < conditions.Length; i++) {
            conditions[i].AddInserts(results, model);
        }

        return results.ToArray();
    }
}
