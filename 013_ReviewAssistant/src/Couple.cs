/*
 * Holds two values in an immutable, sealed container with equality and hash over both items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

#region Tuple

internal sealed class Couple<T0, T1> {
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 _item0;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 _item1;

  [DebuggerHidden]
  public Couple(T0 item0, T1 item1) {
    _item0 = item0;
    _item1 = item1;
  }

  public T0 First { get { return _item0; } }
  public T1 Second { get { return _item1; } }

  [DebuggerHidden]
  public override string ToString() {
    // Items are placed between pieces from ResourceDecoder.GetText; a null item adds no text.
    StringBuilder sb = new StringBuilder(ResourceDecoder.GetText(-1621932348));
    sb.Append(_item0);
    sb.Append(ResourceDecoder.GetText(-1621932504));
    sb.Append(_item1);
    sb.Append(ResourceDecoder.GetText(-1621933022));
    return sb.ToString();
  }

  [DebuggerHidden]
  public override bool Equals(object obj) {
    Couple<T0, T1> tuple = obj as Couple<T0, T1>;
    // Matches only another Couple of the same type arguments with equal items.
    return tuple != null && EqualityComparer<T0>.Default.Equals(_item0, tuple._item0) && EqualityComparer<T1>.Default.Equals(_item1, tuple._item1);
  }

  [DebuggerHidden]
  public override int GetHashCode() {
    // Starts from its own seed and mixes in both item hashes in order.
    int num = 863052976;
    num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this._item0);
    num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this._item1);
    return num;
  }
}
#endregion
