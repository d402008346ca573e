/*
 * Combines INotifyPropertyChanged with an InvokeAction method that accepts an Action.
 */
using System;
using System.ComponentModel;

namespace NormeVex.ViewModel {
  public interface IModelBase : INotifyPropertyChanged {

    void InvokeAction(Action a);

  }
}
