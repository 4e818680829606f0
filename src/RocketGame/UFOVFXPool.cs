/*
 * Pool of UFODropVFX items; UFODrop takes one per paid player with GetItem.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace RocketGame
{
    public class UFOVFXPool : ObjectPool<UFODropVFX>
    {

    }
}
