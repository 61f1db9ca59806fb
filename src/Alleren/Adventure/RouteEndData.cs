/*
 * Script step type with no fields or behaviour beyond those of ScriptData.
 */
using Alleren.Lib;
using UnityEngine;

namespace Alleren.Adventure
{
    public class RouteEndData : ScriptData
    {

        /// <summary>
        /// RouteEndDataコンストラクタ
        /// </summary>
        public RouteEndData()
        {

        }
    }
}
