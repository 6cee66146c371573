/*
 * Holds five values of independent types in an immutable, sealed container whose equality and hash
 * cover all five items, so instances can serve as dictionary or set keys. The constructor fixes
 * the items and First to Fifth read them back. The debugger attributes hide the backing fields and
 * step over the constructor and overrides.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

#region Tuple

internal sealed class Quintuple<T0, T1, T2, T3, T4> {
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 _item0;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 _item1;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T2 _item2;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T3 _item3;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T4 _item4;

  [DebuggerHidden]
  public Quintuple(T0 item0, T1 item1, T2 item2, T3 item3, T4 item4) {
    _item0 = item0;
    _item1 = item1;
    _item2 = item2;
    _item3 = item3;
    _item4 = item4;
  }

  public T0 First { get { return _item0; } }
  public T1 Second { get { return _item1; } }
  public T2 Third { get { return _item2; } }
  public T3 Fourth { get { return _item3; } }
  public T4 Fifth { get { return _item4; } }

  [DebuggerHidden]
  public override string ToString() {
    // Places each item between text pieces from ResourceDecoder.GetText; a null item adds nothing,
    // since StringBuilder.Append(object) skips null.
    StringBuilder sb = new StringBuilder(ResourceDecoder.GetText(-1621932356));
    sb.Append(_item0);
    sb.Append(ResourceDecoder.GetText(-1621932406));
    sb.Append(_item1);
    sb.Append(ResourceDecoder.GetText(-1621932397));
    sb.Append(_item2);
    sb.Append(ResourceDecoder.GetText(-1621932165));
    sb.Append(_item3);
    sb.Append(ResourceDecoder.GetText(-1621932221));
    sb.Append(_item4);
    sb.Append(ResourceDecoder.GetText(-1621933022));
    return sb.ToString();
  }

  [DebuggerHidden]
  public override bool Equals(object obj) {
    Quintuple<T0, T1, T2, T3, T4> tuple = obj as Quintuple<T0, T1, T2, T3, T4>;
    // Equal only to another Quintuple with the same five type arguments whose items all match by
    // EqualityComparer<T>.Default; null or any other type gives false.
    return tuple != null && EqualityComparer<T0>.Default.Equals(_item0, tuple._item0) && EqualityComparer<T1>.Default.Equals(_item1, tuple._item1) && EqualityComparer<T2>.Default.Equals(_item2, tuple._item2) && EqualityComparer<T3>.Default.Equals(_item3, tuple._item3) && EqualityComparer<T4>.Default.Equals(_item4, tuple._item4);
  }

  [DebuggerHidden]
  public override int GetHashCode() {
    // Seeds with a constant, then for each item multiplies by the same factor and adds the item
    // hash, so item order matters; overflow wraps in the default unchecked context and a null item
    // adds 0.
    int num = 2115500635;
    num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this._item0);
    num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this._item1);
    num = -1521134295 * num + EqualityComparer<T2>.Default.GetHashCode(this._item2);
    num = -1521134295 * num + EqualityComparer<T3>.Default.GetHashCode(this._item3);
    num = -1521134295 * num + EqualityComparer<T4>.Default.GetHashCode(this._item4);
    return num;
  }
}
#endregion
