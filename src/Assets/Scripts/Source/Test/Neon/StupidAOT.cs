using System;
using System.Collections.Generic;
using NorviRio.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Payloads.Server;
using UnityEngine;

public class StupidAOT : MonoBehaviour
{
    private void Start()
    {
        //This class is a bullshit workaround for an AOT iOS build bug where serializing
        //List<T> and arbitrary payload Ts will fail because it doesn't generate the code
        //that is required to actually serialize that type
        
        //So we just instantiate a placeholder object of that type, and pass it into some function
        //that does nothing but log it and not to serialize it. The logging forces the compiler
        //to actually validate that those serialized types have that function being called
        //that allows it to be serialized for runtime

        List<Vector2D> list = new List<Vector2D>()
        {
            new Vector2D()
        };
        
        PlayerInputState walkState = new PlayerInputState();
        var conv = new StringEnumConverter();
        List<UserLoadoutData> loadoutDatas = new List<UserLoadoutData>();
        
        ClientAuthenticationPayload authPayload = new ClientAuthenticationPayload();
        authPayload.GameVersion = 42;
        //Get it to say string serialized for that object
        var str = JsonConvert.SerializeObject(authPayload);
        AccountAccessPayload click = new AccountAccessPayload(authPayload);
        Avatar boba = new Avatar();
        UseStupid(list);
        UseStupid(walkState);
        UseStupid(conv);
        UseStupid(loadoutDatas);
        //Serialize "generic"
        UseStupid(str);
        UseStupid(click);

        Authentication(click, 200);
        GenericPayload(boba, 200);
    }

    private void UseStupid<T>(T obj)
    {
        Debug.Log(obj.ToString());
        throw new InvalidOperationException("This should never be used in runtime. This is to fix iOS AOT issues.");
    }

    private void Authentication(AccountAccessPayload payload, int code)
    {
        var c = payload.Data.GameVersion;
        Debug.Log($"{payload} {c}");
    }
    
    private void GenericPayload(BaseData baseData, int code)
    {
        Debug.Log($"{baseData} {code}");
    }
}
