/*
 * A buff applied to a target of type T for a duration, then removed by Unapply.
 */
using UnityEngine;

public interface IBuffEffect<T> {
	T Target { get; set; }
	void Apply(T target, float duration);
	void Unapply();
}
