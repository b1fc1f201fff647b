// Stand-in for Veldevik.Common.ValueObject<T> (editor core, not in this commit): value equality through the
// EqualsCore/GetHashCodeCore overrides of the subclasses.
namespace Veldevik.Common
{
    public abstract class ValueObject<T> where T : ValueObject<T>
    {
        protected abstract bool EqualsCore(T other);

        protected abstract int GetHashCodeCore();

        public override bool Equals(object obj) => obj is T other && EqualsCore(other);

        public override int GetHashCode() => GetHashCodeCore();
    }
}
