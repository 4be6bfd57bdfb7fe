/*
 * Gives each T one shared instance, created by a nested class's static field initializer.
 */
namespace Jalledex
{
public class Singleton<T> where T : new()
{
	protected Singleton(){}

	class SingletonCreator
	{
		internal static readonly T instance = new T();
	}

	public static T Instance
	{
		get {return SingletonCreator.instance;}
	}
}

}
