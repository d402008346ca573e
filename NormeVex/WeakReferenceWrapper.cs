/*
 * Holds a reference that does not keep its target alive. The implicit conversions let a T be
 * stored and read back; the result is null once the target is collected or when the wrapper itself
 * is null.
 */
using System;

namespace NormeVex
{
	public class WeakReferenceWrapper<T> where T : class
	{
		private readonly WeakReference reference;

		public WeakReferenceWrapper(T target)
		{
			reference = new WeakReference(target);
		}

		public static implicit operator T(WeakReferenceWrapper<T> wrapper)
		{
			return wrapper == null ? null
					: !wrapper.reference.IsAlive ? null
					: wrapper.reference.Target as T;
		}

		public static implicit operator WeakReferenceWrapper<T>(T target)
		{
			return new WeakReferenceWrapper<T>(target);
		}

		public virtual T Target
		{
			get { return !reference.IsAlive ? null : reference.Target as T; }
		}
	}
}
