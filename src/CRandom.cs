/// <summary>
/// In-place shuffle with UnityEngine.Random, every order equally likely (Fisher-Yates).
/// </summary>
public static class CRandom
{
    public static void Shuffle<T>(T[] aArray)
    {
        for (int i = aArray.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tItem = aArray[i];
            aArray[i] = aArray[j];
            aArray[j] = tItem;
        }
    }
}
