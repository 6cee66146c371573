/*
 * Holds two items in readonly fields, set once by the constructor and read through First and
 * Second. Equals compares both items with their default equality comparers, and GetHashCode folds
 * both item hashes into one number, so equal pairs give equal hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class Pair4<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 m_Item0;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 m_Item1;

    [System.Diagnostics.DebuggerHidden]
    public Pair4(T0 item0, T1 item1)
    {
        m_Item0 = item0;
        m_Item1 = item1;
    }

    public T0 First
    {
        get { return m_Item0; }
    }

    public T1 Second
    {
        get { return m_Item1; }
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder(ResourceDecoder.GetText(-1621933807));
        sb.Append(m_Item0);
        sb.Append(ResourceDecoder.GetText(-1621933621));
        sb.Append(m_Item1);
        sb.Append(ResourceDecoder.GetText(-1621933022));
        return sb.ToString();
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object o)
    {
        // A null argument, another type or a Pair4 with other type arguments makes as return null,
        // so the result is false; null items are compared by the default comparers without
        // throwing.
        Pair4<T0, T1> tuple = o as Pair4<T0, T1>;
        return tuple != null &&
                EqualityComparer<T0>.Default.Equals(m_Item0, tuple.m_Item0) &&
                EqualityComparer<T1>.Default.Equals(m_Item1, tuple.m_Item1);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Each item hash is added after multiplying the running value; unchecked makes overflow
        // wrap, and item order matters.
        int hc = 2038892969;
        hc = unchecked(-1521134295 * hc + EqualityComparer<T0>.Default.GetHashCode(m_Item0));
        hc = unchecked(-1521134295 * hc + EqualityComparer<T1>.Default.GetHashCode(m_Item1));
        return hc;
    }
}
