/*
 * Each call returns a new ActiveObject with its own worker thread.
 */
namespace Ixvera.Proglibs.AO {
  public static class ActiveObjectFactory {
    public static IActiveObject CreateActiveObject() {
      return new ActiveObject();
    }
  }
}
