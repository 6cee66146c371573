/*
 * Holds four values in an immutable, sealed container that compares and hashes by all four items
 * in order, so equal contents give equal keys in hashed collections. Items are set once in the
 * constructor and read through First to Fourth.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

#region Tuple

internal sealed class Quadruple2<T0, T1, T2, T3> {
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 _item0;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 _item1;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T2 _item2;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T3 _item3;

  [DebuggerHidden]
  public Quadruple2(T0 item0, T1 item1, T2 item2, T3 item3) {
    _item0 = item0;
    _item1 = item1;
    _item2 = item2;
    _item3 = item3;
  }

  public T0 First { get { return _item0; } }
  public T1 Second { get { return _item1; } }
  public T2 Third { get { return _item2; } }
  public T3 Fourth { get { return _item3; } }

  [DebuggerHidden]
  public override string ToString() {
    // Interleaves the four items with text pieces from ResourceDecoder.GetText; null items add no
    // text.
    StringBuilder sb = new StringBuilder(ResourceDecoder.GetText(-1621932489));
    sb.Append(_item0);
    sb.Append(ResourceDecoder.GetText(-1621932541));
    sb.Append(_item1);
    sb.Append(ResourceDecoder.GetText(-1621932527));
    sb.Append(_item2);
    sb.Append(ResourceDecoder.GetText(-1621932291));
    sb.Append(_item3);
    sb.Append(ResourceDecoder.GetText(-1621933022));
    return sb.ToString();
  }

  [DebuggerHidden]
  public override bool Equals(object obj) {
    Quadruple2<T0, T1, T2, T3> tuple = obj as Quadruple2<T0, T1, T2, T3>;
    // Needs an instance of exactly Quadruple2 with the same type arguments; every item must match
    // by its default comparer, and null gives false.
    return tuple != null && EqualityComparer<T0>.Default.Equals(_item0, tuple._item0) && EqualityComparer<T1>.Default.Equals(_item1, tuple._item1) && EqualityComparer<T2>.Default.Equals(_item2, tuple._item2) && EqualityComparer<T3>.Default.Equals(_item3, tuple._item3);
  }

  [DebuggerHidden]
  public override int GetHashCode() {
    // Multiply-add over the items from a fixed seed; swapping two items usually changes the hash,
    // and int overflow wraps unless checked arithmetic is switched on.
    int num = 1849618238;
    num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this._item0);
    num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this._item1);
    num = -1521134295 * num + EqualityComparer<T2>.Default.GetHashCode(this._item2);
    num = -1521134295 * num + EqualityComparer<T3>.Default.GetHashCode(this._item3);
    return num;
  }
}
#endregion
