/*
 * Holds three values in an immutable, sealed container with value equality over all three items,
 * usable as a hashed key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

#region Tuple

internal sealed class Triple<T0, T1, T2> {
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 _item0;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 _item1;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T2 _item2;

  [DebuggerHidden]
  public Triple(T0 item0, T1 item1, T2 item2) {
    _item0 = item0;
    _item1 = item1;
    _item2 = item2;
  }

  public T0 First { get { return _item0; } }
  public T1 Second { get { return _item1; } }
  public T2 Third { get { return _item2; } }

  [DebuggerHidden]
  public override string ToString() {
    // Each item is written between pieces from ResourceDecoder.GetText; a null item leaves only
    // the surrounding pieces.
    StringBuilder sb = new StringBuilder(ResourceDecoder.GetText(-1621932950));
    sb.Append(_item0);
    sb.Append(ResourceDecoder.GetText(-1621932938));
    sb.Append(_item1);
    sb.Append(ResourceDecoder.GetText(-1621932971));
    sb.Append(_item2);
    sb.Append(ResourceDecoder.GetText(-1621933022));
    return sb.ToString();
  }

  [DebuggerHidden]
  public override bool Equals(object obj) {
    Triple<T0, T1, T2> tuple = obj as Triple<T0, T1, T2>;
    // True only for another Triple of the same type arguments whose three items all match by
    // EqualityComparer<T>.Default.
    return tuple != null && EqualityComparer<T0>.Default.Equals(_item0, tuple._item0) && EqualityComparer<T1>.Default.Equals(_item1, tuple._item1) && EqualityComparer<T2>.Default.Equals(_item2, tuple._item2);
  }

  [DebuggerHidden]
  public override int GetHashCode() {
    // Fixed seed, then one multiply-add per item in order, so the hash stays consistent with
    // Equals.
    int num = -1033058967;
    num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this._item0);
    num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this._item1);
    num = -1521134295 * num + EqualityComparer<T2>.Default.GetHashCode(this._item2);
    return num;
  }
}
#endregion
