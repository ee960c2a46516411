/*
 * Zenject factory whose Create makes home screen gallery tiles through the container's binding.
 */
using Zenject;

public class HomeScreen_ModelTexture_Factory : PlaceholderFactory<HomeScreen_ModelTexture>
{
}
