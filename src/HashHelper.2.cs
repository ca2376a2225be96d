internal static partial class HashHelper
{
    internal static int RandomValue {
        get {
            // Calls CreateRandom on every read, so no value is cached between reads.
            return  NextInRange(  CreateRandom(), 1, int.MaxValue);
        }
    }
}
