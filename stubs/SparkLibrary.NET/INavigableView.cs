// Stands in for SparkLibrary.NET's INavigableView: a marker; the program calls nothing through it.
namespace SparkLibrary.NET;

public interface INavigableView
{
}
