/*
 * Two static methods with empty bodies, and two field-only classes, where Test holds a dictionary
 * of Test2 values.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class TestCode
{
    public static void DoTestCodePostLoad()
    {
    }

    public static void DoTestCodePreLoad()
    {
    }
}

public class Test
{
    public Dictionary<string, Test2> fruitNumbers;
    public string name;
    public int expiry;
    public string[] sizes;
}

public class Test2
{
    public int sourness;
    public int tastyness;
}
