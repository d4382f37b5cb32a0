// The EvnoRio data-structure namespace that ModuleChoiceSceneScript imports; none of its types is used here.
namespace EvnoRioDataStructures
{
}
