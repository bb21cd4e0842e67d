/*
 * Concrete subclasses of the generic UnityEvents; EventManager stores and matches these exact
 * types.
 */
using UnityEngine.Events;

public class UnitySingleParamEvent<T> : UnityEvent<T> { }
public class UnityDoubleParamEvent<T0, T1> : UnityEvent<T0, T1> { }
