// Example: a GameSense RateRange and a Bounds written to fsData through their converters (RateRangeConverter,
// named by RateRange's [fsObject]; Bounds_DirectConverter, found for the Bounds type), printed as JSON, then read
// back. Run: dotnet run --project examples/Serialization
using System;
using System.Linq;
using FullSerializer;
using SteelSeries.GameSense;
using UnityEngine;

static class Program {
  static void Main() {
    var serializer = new fsSerializer();

    // Below 50 the event vibrates twice a second at most 3 times; from 50 up, 8 times a second once.
    var rate = RateRange.Create(new[] {
      new FreqRepeatLimitPair { low = 0, high = 50, frequency = 2, repeatLimit = 3 },
      new FreqRepeatLimitPair { low = 50, high = 100, frequency = 8, repeatLimit = 1 }
    });
    serializer.TrySerialize(rate, out fsData rateData).AssertSuccess();
    Console.WriteLine("RateRange as JSON: " + rateData);
    RateRange rateBack = null;
    serializer.TryDeserialize(rateData, ref rateBack).AssertSuccess();
    Console.WriteLine("read back: " + string.Join("; ", rateBack.frequency.Zip(rateBack.repeatLimit, (f, r) =>
      $"{f.low}..{f.high}: {f.frequency}/s, repeat limit {r.repeatLimit}")));

    var bounds = new Bounds(new Vector3(1, 0.5f, -2), new Vector3(4, 1, 3));
    serializer.TrySerialize(bounds, out fsData boundsData).AssertSuccess();
    Console.WriteLine("Bounds as JSON: " + boundsData);
    Bounds boundsBack = default;
    serializer.TryDeserialize(boundsData, ref boundsBack).AssertSuccess();
    Console.WriteLine($"read back: {boundsBack} (min {boundsBack.min}, max {boundsBack.max}), equal: {boundsBack.Equals(bounds)}");
  }
}
