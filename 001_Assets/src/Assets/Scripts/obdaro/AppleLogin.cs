/*
 * Apple sign-in coroutines that yield a single null frame and return without calling callback or
 * errCallback, so a caller waiting on either gets no result.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


namespace ObdaRo
{
    public static class AppleLogin
    {
        public static IEnumerator RegisterNewUser(object appleIDCred, HA_UserKind userKind, Action<SaveUserSuccessResult> callback, Action<ConnectionError> errCallback = null)
        {
            yield return null;
        }

        public static IEnumerator QuickLogin(object appleIDCred, Action<SaveUserSuccessResult> callback, Action<ConnectionError> errCallback = null)
        {
            yield return null;
        }
    }
}
