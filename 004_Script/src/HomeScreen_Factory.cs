/*
 * Zenject placeholder factory used to create HomeScreen instances through the container.
 */
using Zenject;

public class HomeScreen_Factory : PlaceholderFactory<HomeScreen> { }
