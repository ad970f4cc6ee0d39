// Stands in for the JsonFx.Json and Zalvinor.Cereal libraries: only `using` lines name them and
// nothing from them is used, so empty namespace declarations are enough for the directives.
namespace JsonFx.Json { }
namespace Zalvinor.Cereal { }
