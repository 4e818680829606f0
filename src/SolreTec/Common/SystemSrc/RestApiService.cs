/*
 * Wraps UnityWebRequest GET and POST calls in UniRx observables. Each observable method starts a
 * coroutine that builds the full URL, applies the shared headers, sends the request and reports
 * the response body to the observer. The generic overloads then parse that body with JsonUtility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UniRx;
using UnityEngine;
using org.ElvoMex.Core;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace SolreTec.Common.SystemSrc
{
    public class RestApiService
    {
        private string _baseUrl;
        /// <summary>
        /// Applied to every request, so it must not be null.
        /// </summary>
        private Dictionary<string, string> _headers;

        public RestApiService(string baseUrl, Dictionary<string, string> headers)
        {
            _baseUrl = baseUrl;
            _headers = headers;
        }

        public IObservable<string> Get(string point)
        {
            // FromCoroutine starts the coroutine on each subscription, so every subscriber
            // triggers its own request and nothing is sent without one.
            return Observable.FromCoroutine<string>((observer, cancel) => Get(point, observer));
        }

        public IObservable<string> Post(string point, string json)
        {
            return Observable.FromCoroutine<string>((observer, cancel) => Post(point, json, observer));
        }

        public IObservable<T> Get<T>(string point)
        {
            // Parsing runs only on the success path; transport errors pass through as OnError
            // without reaching JsonUtility.
            return Get(point).Select(JsonUtility.FromJson<T>);
        }

        public IObservable<T> Post<T>(string point, string json)
        {
            return Post(point, json).Select(JsonUtility.FromJson<T>);
        }

        public IEnumerator Get(string point, IObserver<string> observer)
        {
            // The point is appended to the base URL as it is, so it needs its own leading slash,
            // e.g. the base plus /ping.
            var url = _baseUrl + point;
            Log.Debug("GET " + url);
            using UnityWebRequest request = UnityWebRequest.Get(url);
            foreach (var pair in _headers)
            {
                request.SetRequestHeader(pair.Key, pair.Value);
            }

            yield return request.SendWebRequest();
            // Success emits the body once and then completes. Any other result, such as a
            // connection or HTTP error, becomes OnError carrying Unity's error text.
            if (request.result == UnityWebRequest.Result.Success)
            {
                Log.Debug("GET RESPONSE " + request.downloadHandler.text);
                observer.OnNext(request.downloadHandler.text);
                observer.OnCompleted();
            }
            else
            {
                observer.OnError(new Exception(request.error));
            }
        }

        public IEnumerator Post(string point, string json, IObserver<string> observer)
        {
            var url = _baseUrl + point;
            Log.Debug("POST " + url);
            using UnityWebRequest request = new UnityWebRequest(url, "POST");
            var jsonBytes = Encoding.UTF8.GetBytes(json);
            // Unlike UnityWebRequest.Get, this constructor attaches no handlers, so the upload of
            // the body and the response buffer must be set explicitly.
            request.uploadHandler = new UploadHandlerRaw(jsonBytes);
            request.downloadHandler = new DownloadHandlerBuffer();
            foreach (var pair in _headers)
            {
                request.SetRequestHeader(pair.Key, pair.Value);
            }

            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                Log.Debug("POST RESPONSE " + request.downloadHandler.text);
                observer.OnNext(request.downloadHandler.text);
                observer.OnCompleted();
            }
            else
            {
                observer.OnError(new Exception(request.error));
            }
        }
    }
}
