// Stand-in for FullSerializer.fsObjectAttribute (FullSerializer library, not available here): names the
// converter that fsSerializer uses for the type instead of reflecting its members.
using System;

namespace FullSerializer {
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
  public sealed class fsObjectAttribute : Attribute {
    public Type Converter;
  }
}
