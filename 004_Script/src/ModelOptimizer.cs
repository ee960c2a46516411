/*
 * Queues models for optimization and works through them on whichever thread runs DoWork.
 * OptimizeModel pushes a model under the lock after calling LoadAtlas on its atlas, if any, on the
 * caller's thread. The worker pops up to 100 models per pass, newest first, calls optimize(true)
 * on each and hands each one to MeshGenerator.Current when that exists. While the stack is empty,
 * the worker sleeps 10 ms between passes until Terminate is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Unity.Profiling;
using UnityEngine;

public class ModelOptimizer
{
    private static ProfilerMarker s_ProfilerMarkerDoWork = new(nameof(ModelOptimizer) + "." + nameof(DoWork));

    private readonly Stack<LDrawModel> _modelStack = new();

    private readonly object _syncRoot = new();

    // 添加变量保存当前在执行的模型
    // 是为了解决：
    // (1) OptimizeModel当前模型时，_modelStack Peek()查找到的模型已经被pop出栈出来了，导致重复压栈执行
    // (2) 会优化被模型栈中没有的得模型
    private LDrawModel _currentModel;

    private bool _isTerminate;

    public void Terminate()
    {
        _isTerminate = true;
    }

    /// <summary>
    /// A model waiting in the stack can be pushed again; the worker skips any that are already
    /// optimized.
    /// </summary>
    public void OptimizeModel(LDrawModel model)
    {
        lock (_syncRoot)
        {
            // 在执行了模型不被优化
            if (_currentModel == model)
                return;
            if (model.IsOptimized)
                return;

            model.Atlas?.LoadAtlas();
            
            _modelStack.Push(model);
        }
    }

    public void DoWork()
    {
        while (!_isTerminate)
        {
            DoWorkSynchronous();

            if (_modelStack.Count == 0)
                Thread.Sleep(10);
        }
    }

    private void DoWorkSynchronous()
    {
        using (s_ProfilerMarkerDoWork.Auto())
        {
            for (var i = 0; i < 100; i++)
            {
                if (_isTerminate)
                    return;
                lock (_syncRoot)
                {
                    if (_modelStack.Count == 0)
                        return;
                    _currentModel = _modelStack.Pop();
                }
                if (!_currentModel.IsOptimized)
                {
                    try
                    {
                        _currentModel.optimize(true);
                        if (MeshGenerator.Current != null)
                            MeshGenerator.Current.Add(_currentModel);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                lock (_syncRoot)
                    _currentModel = null;
            }
        }
    }
}
