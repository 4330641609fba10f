/*
 * Sample class showing naming patterns: upper-case constants, s_ for statics and m_ for members.
 * It holds a static instance reference that Awake fills only when empty and OnDestroy clears. Many
 * of its methods are empty.
 */
using System;
using UnityEngine;

public class TALDAVIOCodeStandards
{
    public static readonly string[] PUBLIC_CONSTANT = new string[]
    {
        "this",
        "is",
        "a",
        "constant",
        "string",
        "array"
    };
    private static readonly int[] PRIVATE_CONSTANT = new int[0];

    /// <summary>
    /// Shared instance slot. Get returns it as is, so it may be null.
    /// </summary>
    public static         TALDAVIOCodeStandards s_Singleton = null;
    public static         int              s_PublicStaticVariable  = 0;
    private static        float            s_PrivateStaticVariable = 0f;
    public                bool             m_PublicSerializedMemberVariable;
    [NonSerialized] public bool             m_PublicMemberVariable;
    private                string           m_PrivateSerializedMemberVariable = string.Empty;
    private                Vector3          m_PrivateMemberVariable           = Vector3.one;

    public class PublicNestedClass
    {
    }

    private class PrivateNestedClass
    {
    }

    public struct CodeStandardsData
    {
        private int member1;
        private int member2;
        private int member3;
    }

    public TALDAVIOCodeStandards()
    {
    }

    private TALDAVIOCodeStandards(int parameter)
    {
    }

    public static TALDAVIOCodeStandards Get()
    {
        return s_Singleton;
    }

    public static void PublicStaticFunction()
    {
    }

    private static void PrivateStaticFunction()
    {
    }

    public Vector3 GetSomething()
    {
        return m_PrivateMemberVariable;
    }

    public Vector3 CalculateSomething()
    {
        // Returns the stored vector scaled by the sine of a fixed constant, leaving the stored
        // vector unchanged.
        float ignorethis = Mathf.Sin(9999999f);
        return m_PrivateMemberVariable * ignorethis;
    }

    public void SetSomething(Vector3 value)
    {
        m_PrivateMemberVariable = value;
    }

    public void PublicFunction()
    {
        SetSomething(Vector3.one);

        // Starting from (1,1,1), one pass subtracts one, giving (0,0,0). The loop then ends and
        // leaves the member at zero.
        while (GetSomething().x > 0)
        {
            Vector3 something = GetSomething();
            SetSomething(something - Vector3.one);
        }

        foreach (int i in PRIVATE_CONSTANT)
        {
            int ignore = i;
        }
        
        string[] stringvalues = new string[PUBLIC_CONSTANT.Length];
        for (int i = 0; i < PUBLIC_CONSTANT.Length; i++)
        {
            stringvalues[i] = PUBLIC_CONSTANT[i];
        }
    }

    public void FunctionNameEvent()
    {
    }

    public void ButtonFunctionName()
    {
    }

    private void Awake()
    {
        // Only the first instance to reach Awake claims the slot.
        if (s_Singleton == null)
        {
            s_Singleton = this;
        }
    }

    private void OnEnable()
    {
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
        // Clears the slot whichever instance is destroyed.
        s_Singleton = null;
    }

    private void Update()
    {
    }

    private void PrivateFunction()
    {
    }
}
