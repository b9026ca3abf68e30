// Stand-in of the JsonFx asset: the scripts only name its namespace in a using line.
namespace JsonFx.Json
{
}
