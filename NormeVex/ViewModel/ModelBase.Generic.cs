using System;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using MineRia;
using NormeVex.Collections;
using System.Linq;

namespace NormeVex.ViewModel
{
	/// <summary>
	///     Data can only be modified through commands providing a clear undo/redo functionality.
	///     Useful for desktop applications such as WPF, Windows Forms or Mac OS X.
	/// </summary>
	/// <typeparam name="T">Type T is the data type the ViewModel exposes for data-binding.</typeparam>
	public abstract class UndoModelBase<T> : ModelBase<T>, ISerializable
	{
		protected UndoModelBase()
		{
			// The stacks are created through InvokeAction so they belong to the same thread that
			// raises the change notifications.
			InvokeAction(() =>
			{
				UndoStack = new ObservableCollection<UndoAction>();
				RedoStack = new ObservableCollection<UndoAction>();
			});
		}

		protected UndoModelBase(string filename) : base(filename)
		{
			InvokeAction(() => 
			{
				UndoStack = new ObservableCollection<UndoAction>();
				RedoStack = new ObservableCollection<UndoAction>();
			});
		}

		protected UndoModelBase(T data) : base(data)
		{
			InvokeAction(() => 
			{
				UndoStack = new ObservableCollection<UndoAction>();
				RedoStack = new ObservableCollection<UndoAction>();
			});
		}

		public ObservableCollection<UndoAction> UndoStack { get; private set; }
		public ObservableCollection<UndoAction> RedoStack { get; private set; }
		/// <summary>
		/// Recording a new action clears the redo history, so a redo always replays on top of the
		/// state it was undone from.
		/// </summary>
		public void Track(UndoAction action)
		{
			InvokeAction(() => 
			{
				UndoStack.Add(action);
				RedoStack.Clear();
				UpdateEnabledFlags();
			});
		}

		public bool CanUndo { get { return UndoStack.Count > 0; } }
		public bool CanRedo { get { return RedoStack.Count > 0; } }

		private void UpdateEnabledFlags()
		{
			NotifyPropertyChanged("CanUndo");
			NotifyPropertyChanged("CanRedo");
		}

		/// <summary>
		/// Undo pops the newest entry and puts it at index 0 of RedoStack, so Redo takes entries
		/// back in reverse order of undoing.
		/// </summary>
		public void Undo()
		{
			if (UndoStack.Count <= 0)
				return;

			var action = UndoStack.Last();
			UndoStack.RemoveAt(UndoStack.Count - 1);

			// A null entry is dropped without being moved to the other stack, but the flags are
			// still refreshed.
			if (action != null)
			{
				action.ApplyUndo();
				RedoStack.Insert(0, action);
			}

			UpdateEnabledFlags();
		}

		public void Redo()
		{
			if (RedoStack.Count <= 0)
				return;

			var action = RedoStack.First();
			RedoStack.RemoveAt(0);

			if (action != null)
			{
				action.ApplyRedo();
				UndoStack.Add(action);
			}

			UpdateEnabledFlags();
		}
	}

	/// <summary>
	///     Data is only marked as changed. User manually has to save in order to commit changes.
	///     Useful for Microsoft Silverlight or Dependency Property based applications.
	/// </summary>
	/// <typeparam name="T">Type T is the data type the ViewModel exposes for data-binding.</typeparam>
	public abstract class ModelBase<T> : ModelBase, ISerializable
	{
		protected ModelBase()
		{
		}

		protected ModelBase(string filename)
		{
			BackingStore = XmlHelper.Deserialize<T>(filename);
		}

		protected ModelBase(T data)
		{
			BackingStore = data;
		}

		public virtual void UpdateBackingStore()
		{
		}

		/// <summary>
		/// Nulls are skipped, so the returned array can be shorter than the list; a null list gives
		/// an empty array.
		/// </summary>
		protected static T2[] UpdateBackingStore<T1, T2>(System.Collections.Generic.IList<T1> list) where T1 : ModelBase<T2> where T2 : new()
		{
			if (list == null)
				return new T2[0];

			return list.Where(x => x != null).ToList().Select(x => x.BackingStore).ToArray();
		}

		/// <summary>
		/// BackingStore is written as the root object by Serialize, so the wrapper's own properties
		/// are excluded from XML.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public T BackingStore { get; protected set; }

		[XmlIgnore]
		[Browsable(false)]
		public T Data { get { return BackingStore; } }

		public void Serialize(string filename)
		{
			XmlHelper.Serialize<T>(BackingStore, filename, true);
		}

		public void Serialize(Stream stream)
		{
			XmlHelper.SerializeToStream<T>(BackingStore, stream, true);
		}

		[Browsable(false)]
		public object SerializedObject
		{
			get { return BackingStore; }
		}
	}
}
