/*
 * Holds two values in an immutable, sealed container that compares and hashes by both items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

#region Tuple

internal sealed class Pair2<T0, T1> {
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 _item0;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 _item1;

  [DebuggerHidden]
  public Pair2(T0 item0, T1 item1) {
    _item0 = item0;
    _item1 = item1;
  }

  public T0 First { get { return _item0; } }
  public T1 Second { get { return _item1; } }

  [DebuggerHidden]
  public override string ToString() {
    // Both items are written between pieces from ResourceDecoder.GetText.
    StringBuilder sb = new StringBuilder(ResourceDecoder.GetText(-1621933039));
    sb.Append(_item0);
    sb.Append(ResourceDecoder.GetText(-1621932803));
    sb.Append(_item1);
    sb.Append(ResourceDecoder.GetText(-1621933022));
    return sb.ToString();
  }

  [DebuggerHidden]
  public override bool Equals(object obj) {
    Pair2<T0, T1> tuple = obj as Pair2<T0, T1>;
    // A different type, even with matching items, or null gives false.
    return tuple != null && EqualityComparer<T0>.Default.Equals(_item0, tuple._item0) && EqualityComparer<T1>.Default.Equals(_item1, tuple._item1);
  }

  [DebuggerHidden]
  public override int GetHashCode() {
    // Seeded multiply-add over both items; a null item adds 0, and overflow wraps by default.
    int num = -890261653;
    num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this._item0);
    num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this._item1);
    return num;
  }
}
#endregion
