/*
 * A static class with no members; its static constructor runs no code.
 */
using System.Windows.Input;

namespace NormeVex.Commands {
  public static class ApplicationCommands {

    static ApplicationCommands() {
    }

  }
}
