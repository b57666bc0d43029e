/*
 * Scene that runs the base start-up when it begins and then shows the login screen.
 */
using UnityEngine;
using Briteto.VELNETIX;

namespace Briteto
{
  public class SceneStructure : BritetoScene
  {
    public override void SceneBegin()
    {
      base.SceneBegin();
      ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenLoginNameHash);
    }
  }
}
