/*
 * Mutable struct pair with public fields; assigning it copies both fields.
 */
namespace Utils
{
    public struct Pair<A, B>
    {
        public A First;
        public B Second;
        public Pair(A first, B second)
        {
            this.First = first;
            this.Second = second;
        }
    }
}
