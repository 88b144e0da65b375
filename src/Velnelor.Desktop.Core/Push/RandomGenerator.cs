/*
 * Supplies random doubles in [0, 1) from the shared, thread-safe Random instance.
 */
using System;

namespace Velnelor.Desktop.Core.Push;

public class RandomGenerator : IGenerateRandom
{
    private static readonly Random _random = Random.Shared;
    public double NextDouble() => _random.NextDouble();
}
