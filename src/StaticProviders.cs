/*
 * Exposes an InactiveUsersController reference set in the scene.
 */
using UnityEngine;

public class StaticProviders : MonoBehaviour
{
    public InactiveUsersController InactiveUsers;
}
