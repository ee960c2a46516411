/*
 * Walks a connectivity's segment on screen, yielding sample points about one grid unit apart from
 * its projected start to its projected end. The constructor projects both ends once and
 * precomputes the step vector and the step count. MoveNext advances an index, rounds each sample
 * to the grid, and skips any sample whose rounded point lies outside the pixel rect. GetEnumerator
 * returns a copy of the struct, so foreach works over that copy without advancing the original.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Script.Supports.Utils;
using Studio.Connectivity;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using static Unity.Mathematics.math;

namespace Script.Supports
{
    /// <summary>
    /// Screen Space(정수화 됨)
    /// </summary>
    public struct ConnectivityScreenSpacePositionSet : IEnumerator<NativeConnectivitySampleInfo>
    {
        /// <summary>
        /// Fixed at construction; only _index and _current change, in MoveNext and Reset.
        /// </summary>
        private readonly NativeConnectivityInfo _info; 
        private readonly Rect _pixelRect;
        private readonly float4 _screenPosOfStart;
        private readonly float4 _screenPosOfEnd;
        private readonly int _steps;
        private readonly GridType _gridType;
        private readonly float4 _increment;
        private int _index;
        private NativeConnectivitySampleInfo _current;

        public NativeConnectivitySampleInfo Current
        {
            get
            {
                if (!_current.Connectivity.IsValid)
                    throw new InvalidOperationException();
                return _current;
            }
        }

        /// <summary>
        /// The non-generic Current returns the stored sample without the validity check the typed
        /// Current makes.
        /// </summary>
        object IEnumerator.Current => _current;

        public ConnectivityScreenSpacePositionSet(in NativeConnectivityInfo info, in ProjectionInfo projectionInfo, GridType gridType)
        {
            _info = info;
            _pixelRect = projectionInfo.PixelRect;
            _screenPosOfStart = projectionInfo.Project(info.WorldPos);
            _gridType = gridType;

            if (info.Length > 0)
            {
                _screenPosOfEnd = projectionInfo.Project(info.EndWorldPos);
                var unitLength = distance(_screenPosOfStart.xy, _screenPosOfEnd.xy);
                var unitLengthXZ = _gridType.UnitValueXZ();
                // Scales the start-to-end vector to one grid unit of screen length, with all four
                // components stepped together. Example: start (0,0), end (30,40), unit 10 gives a
                // length of 50 and an increment of (6,8).
                _increment = unitLengthXZ * (_screenPosOfEnd - _screenPosOfStart) / unitLength;
                // At least two steps, so both ends are always candidates. With the example above,
                // ceil(50/10) gives 5 steps, and indices 0 to 4 give (0,0), (6,8), (12,16),
                // (18,24) and then the exact end (30,40).
                _steps = max(2, (int)ceil(unitLength / unitLengthXZ));
            }
            else
            {
                _screenPosOfEnd = _screenPosOfStart;
                _increment = float4.zero;
                _steps = 1;
            }

            // Starts before the first sample, so the first MoveNext yields index 0.
            _index = -1;
            _current = default;
        }
        public ConnectivityScreenSpacePositionSet GetEnumerator() => this;

        public bool MoveNext()
        {
            float4 pos;
            int2 intPos;
            do
            {
                ++_index;
                if (_index >= _steps)
                    return false;
                // The last index uses the projected end itself rather than start plus increment,
                // so the segment always ends exactly on it. A zero-length segment has one step and
                // yields only the start.
                pos = _index > 0 && _index == _steps - 1 ? _screenPosOfEnd : _screenPosOfStart + (_increment * _index);
                // Only x and y are rounded; the unrounded float4 is kept alongside as
                // ScreenPosition.
                intPos = new int2(_gridType.RoundToGridUnit(pos.x), _gridType.RoundToGridUnit(pos.y));
            } while(!_pixelRect.Contains((Vector2)(float2)intPos));

            _current = new NativeConnectivitySampleInfo(_info)
            {
                ScreenPosition = pos,
                ScreenPositionRounded = intPos
            };
            // Reached only for a sample inside the pixel rect; once the index reaches _steps,
            // MoveNext returns false instead.
            return true;
        }

        public void Reset()
        {
            _index = -1;
            _current = default;
        }

        public void Dispose() {}
    }
}
