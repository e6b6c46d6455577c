/*
 * Holder from CreateInner; ActiveObject's implementation fixes Value at construction.
 */
namespace Ixvera.Proglibs.AO {
  public interface IInner<T> {
    T Value { get; }
  }
}
